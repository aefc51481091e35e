/*
 * Shows a bottom sheet with two choices, requesting a new account or entering one, and sends
 * clicks on both to the single listener the caller supplies, so that listener must tell them apart
 * by view id. When the sheet is dismissed through DismissAllowingStateLoss, the listener is
 * disposed and cleared.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomSheet;

namespace Pridavex.Droid.Views.Main;

public class ChooseActionDialogFragment : BottomSheetDialogFragment
{
    private View.IOnClickListener clickListener;

    public ChooseActionDialogFragment(View.IOnClickListener clickListener)
    {
        this.clickListener = clickListener;
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.view_new_account_choice, container, false);

        var requestBtn = view.FindViewById<LinearLayout>(Resource.Id.request_new_account);
        var addBtn = view.FindViewById<LinearLayout>(Resource.Id.enter_new_account);

        requestBtn.SetOnClickListener(this.clickListener);
        addBtn.SetOnClickListener(this.clickListener);

        return view;
    }

    public override void DismissAllowingStateLoss()
    {
        base.DismissAllowingStateLoss();
        // Base dismissal runs first, so the views stop using the listener before it is disposed.
        this.clickListener.Dispose();
        this.clickListener = null;
    }
}
