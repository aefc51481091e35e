/*
 * Builds the edit-account screen as a fragment entirely in code: a relative layout holding two
 * label-and-field pairs and an update button, positioned with EasyLayout constraints.
 * GetFragmentView creates the views, wires a root touch handler and adds all five children before
 * passing root to InitializeConstraints. OnBindViewModel then binds the two fields to
 * EditFieldsViewModel, the button to UpdateCommand and the loader flag to ShowBlockingLoader, and
 * applies the styles. It works on the fields that GetFragmentView assigned, so that method has to
 * have run first.
 */
using Android.Views;
using EasyLayout.Droid;
using Pridavex.Core.Resources.Styles;
using Pridavex.Core.ViewModels.EditAccount;
using Pridavex.Droid.CustomUI;
using Pridavex.Droid.CustomUI.EditText;
using Pridavex.Droid.Infrastructure;
using Pridavex.Views;
using static EasyLayout.Droid.EasyLayout;

namespace Pridavex.Droid.Views.EditAccount;

[MvxFragmentPresentationAttributeX(
    typeof(Pridavex.Core.ViewModels.RootNavigationViewModel),
    Resource.Id.flContentRoot,
    true, Resource.Animation.slide_in_top, Resource.Animation.puff_out, Resource.Animation.fade_in, Resource.Animation.slide_out_bottom, (int)Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds)]
public class EditAccountView : BaseFragment<EditAccountViewModel>
{
    private TextViewX userNameHint;
    private TextInputEditTextX userNameEdit;
    private TextViewX serviceNameHint;
    private TextInputEditTextX serviceNameEdit;
    private ButtonX updateButton;
    /// <summary>
    /// Height of the update button, read by the last constraint in InitializeConstraints; the
    /// button's width there is a fixed 200.
    /// </summary>
    private int updateButtonHeight = 50;

    public override View GetFragmentView()
    {
        // Clickable and FocusableInTouchMode let the root receive touches and take focus itself,
        // which the Touch handler below depends on.
        var root = new RelativeLayoutX(Context!, (MvvmCross.Platforms.Android.Binding.BindingContext.MvxAndroidBindingContext)null)
        {
            Clickable = true,
            FocusableInTouchMode = true
        };

        // Converted from dp, so the left inset inside both fields scales with screen density.
        int textPadding = (int)DimensionHelper.DpToPixels(4);
        
        // Touching empty space hides the keyboard and moves focus onto the root, taking it off
        // whichever field had it; in touch mode RequestFocus only succeeds because the root is
        // focusable in touch mode.
        root.Touch += (sender, args) =>
        {
            AndroidHelper.HideKeyboard(root);
            root.RequestFocus();
        };
        
        userNameHint = new(Context!);
        userNameHint.Text = ViewModel.UserNameHint;
        userNameHint.Gravity = Android.Views.GravityFlags.CenterVertical;
        userNameEdit = new(Context!);
        // Next sends the cursor from the user name field on to the service name field, which uses
        // Done because it is the last input.
        userNameEdit.ImeOptions = Android.Views.InputMethods.ImeAction.Next;
        userNameEdit.Hint = ViewModel.UserNameEditHint;
        userNameEdit.SetPadding(textPadding, 0, 0, 0);
        userNameEdit.SetSingleLine(true);
        
        serviceNameHint = new(Context!);
        serviceNameHint.Text = ViewModel.ServiceNameHint;
        serviceNameHint.Gravity = Android.Views.GravityFlags.CenterVertical;
        serviceNameEdit = new(Context!);
        serviceNameEdit.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
        serviceNameEdit.Hint = "";
        serviceNameEdit.SetPadding(textPadding, 0, 0, 0);
        serviceNameEdit.SetSingleLine(true);
        
        updateButton = new(Context!);
        updateButton.Text = ViewModel.ButtonText;
        
        // All five views are added to root before InitializeConstraints, because its constraint
        // expression places each of them against root.
        root.AddView(userNameHint);
        root.AddView(userNameEdit);
        
        root.AddView(serviceNameHint);
        root.AddView(serviceNameEdit);
        
        root.AddView(updateButton);
        InitializeConstraints(root);

        return root;
    }

    /// <summary>
    /// Shared by both edit fields: grey border, radius and hint colour, a white background, and a
    /// separate BackgroundDisabled colour.
    /// </summary>
    private static XStyle EditStyle { get; } = new()
    {
        Size = 16,
        LineHeight = 16,
        Text = Core.Resources.Styles.ColorGuide.Black,
        TextPressed = Core.Resources.Styles.ColorGuide.Black,
        TextHint = Core.Resources.Styles.ColorGuide.GrayMid,
        TextHintPressed = Core.Resources.Styles.ColorGuide.GrayMid,
        Background = Core.Resources.Styles.ColorGuide.White,
        BackgroundDisabled = Core.Resources.Styles.ColorGuide.GrayLight,
        BorderWidth = 1,
        BorderRadius = 5,
        BorderColor = Core.Resources.Styles.ColorGuide.GrayMid,
        BorderColorFocused = Core.Resources.Styles.ColorGuide.GrayMid,
        BorderColorPressed = Core.Resources.Styles.ColorGuide.GrayMid,
    };

    private static XStyle HintStyle { get; } = new()
    {
        Size = 16,
        LineHeight = 20,
        Text = Core.Resources.Styles.ColorGuide.Black
    };

    /// <summary>
    /// Stacks the views top-down, each anchored to the one above. userNameHint starts 64 below
    /// root's top, userNameEdit begins 16 below the hint and is 40 high, and the service pair
    /// repeats that gap of 16. The button sits 32 below serviceNameEdit, is 200 wide, is centred
    /// horizontally and has height updateButtonHeight (50). Both fields span root's width minus 32
    /// on each side. The hints get only a left and a top constraint, with no width or height.
    /// </summary>
    public void InitializeConstraints(RelativeLayoutX root)
    {
        int paddingSmall = 16;
        int padding = 32;
        int paddingLong = 64;

        ConstrainLayout(root, () =>
            userNameHint.Frame.Left == root.Frame.Left + padding &&
            userNameHint.Frame.Top == root.Frame.Top + paddingLong &&
            userNameEdit.Frame.Left == root.Frame.Left + padding &&
            userNameEdit.Frame.Right == root.Frame.Right - padding &&
            userNameEdit.Frame.Top == userNameHint.Frame.Bottom + paddingSmall &&
            userNameEdit.Frame.Height == 40 &&

            serviceNameHint.Frame.Left == userNameHint.Frame.Left &&
            serviceNameHint.Frame.Top == userNameEdit.Frame.Bottom + paddingSmall &&
            serviceNameEdit.Frame.Left == root.Frame.Left + padding &&
            serviceNameEdit.Frame.Right == root.Frame.Right - padding &&
            serviceNameEdit.Frame.Top == serviceNameHint.Frame.Bottom + paddingSmall &&
            serviceNameEdit.Frame.Height == 40 &&

            updateButton.Frame.Top == serviceNameEdit.Frame.Bottom + padding &&
            GetCenterX(updateButton.Frame) == GetCenterX(root.Frame) &&
            updateButton.Frame.Width == 200 &&
            updateButton.Frame.Height == updateButtonHeight
        );
    }

    protected override void OnBindViewModel(MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<BaseFragment<EditAccountViewModel>, EditAccountViewModel> bindingSet)
    {
        bindingSet.Bind(userNameEdit)
            .For(x => x.Text)
            .To(x => x.EditFieldsViewModel.UserName);
        bindingSet.Bind(serviceNameEdit)
            .For(x => x.Text)
            .To(x => x.EditFieldsViewModel.ServiceName);

        bindingSet.Bind(updateButton).To(vm => vm.UpdateCommand);
        bindingSet.Bind(this).For(v => v.ShowBlockingLoader)
            .To(vm => vm.ShowBlockingLoader);

        // Both fields share the single static EditStyle instance, and both hints share HintStyle.
        userNameEdit.Style = EditStyle;
        serviceNameEdit.Style = EditStyle;
        updateButton.Style = StyleGuide.PrimaryButtonStyle;

        // Copied once, not bound: if IsUserNameEditingEnabled changes after this runs, the field's
        // enabled state does not follow it.
        userNameEdit.Enabled = ViewModel.IsUserNameEditingEnabled;
        
        userNameHint.Style = HintStyle;
        serviceNameHint.Style = HintStyle;
    }
}
