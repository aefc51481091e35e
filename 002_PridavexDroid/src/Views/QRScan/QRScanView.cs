/*
 * Builds the scanner screen in code and binds it. GetFragmentView creates a ScannerView and a
 * full-width button, places them with EasyLayout constraints, and stores both in fields that
 * OnBindViewModel then binds to the view model. The view has to be built before the bindings are
 * applied, since the binding targets are those fields.
 */
using Android.Views;
using MvvmCross.Binding.BindingContext;
using Pridavex.Core.Resources;
using Pridavex.Core.Resources.Styles;
using Pridavex.Core.ViewModels;
using Pridavex.Droid.CustomUI;
using Pridavex.Views;
using static EasyLayout.Droid.EasyLayout;

namespace Pridavex.Droid.Views.QRScan
{
    /// <summary>
    /// The camera scanner, with a button below it for adding an account by hand.
    /// </summary>
    [MvxFragmentPresentationAttributeX(typeof(RootNavigationViewModel), Resource.Id.content_frame, true)]
    public class QRScanView : BaseFragment<QRScanViewModel>
    {
        private ScannerView scannerView;
        private ButtonX addManuallyButton;

        public override View GetFragmentView()
        {
            var root = new RelativeLayoutX(Context);

            // The view model is handed over in a WeakReference, so that reference alone does not
            // keep the view model alive.
            scannerView = new ScannerView(Context, new WeakReference(ViewModel));
            addManuallyButton = new ButtonX(Context)
            {
                Text = Lang.AddAccount,
                Style = StyleGuide.PrimaryButtonStyle
            };

            root.AddView(scannerView);
            root.AddView(addManuallyButton);

            // Tying the scanner's bottom to the button's top gives the scanner all the height left
            // after the button's fixed 50.
            ConstrainLayout(root, () =>
                scannerView.Frame.Top == root.Frame.Top &&
                scannerView.Frame.Left == root.Frame.Left &&
                scannerView.Frame.Right == root.Frame.Right &&
                scannerView.Frame.Bottom == addManuallyButton.Frame.Top &&
                addManuallyButton.Frame.Left == root.Frame.Left &&
                addManuallyButton.Frame.Right == root.Frame.Right &&
                addManuallyButton.Frame.Bottom == root.Frame.Bottom &&
                addManuallyButton.Frame.Height == 50);

            return root;
        }

        protected override void OnBindViewModel(MvxFluentBindingDescriptionSet<BaseFragment<QRScanViewModel>, QRScanViewModel> bindingSet)
        {
            bindingSet.Bind(scannerView).For("Scanning").To(vm => vm.Scanning);
            bindingSet.Bind(addManuallyButton).To(vm => vm.AddAccountCommand);
        }
    }
}
