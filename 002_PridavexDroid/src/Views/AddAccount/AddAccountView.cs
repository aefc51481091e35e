/*
 * Builds the add-account screen in code: a relative layout holding an icon, a header, two
 * single-line text fields and a button, placed with EasyLayout constraints. GetFragmentView
 * creates and positions the views. OnBindViewModel then binds them to the view model, so the
 * fields must already exist when binding runs. The icon is rendered from an SVG resource name
 * through a converter. The text fields write back into the view model's nested account fields, and
 * the button runs the add command.
 */
using Android.Views;
using MvvmCross.Binding.BindingContext;
using Pridavex.Core.Resources.Styles;
using Pridavex.Core.ViewModels.AddAccount;
using Pridavex.Droid.CustomUI;
using Pridavex.Droid.CustomUI.EditText;
using Pridavex.UI.Converters;
using Pridavex.Views;
using static EasyLayout.Droid.EasyLayout;

namespace Pridavex.Droid.Views.AddAccount
{
    /// <summary>
    /// The account type's icon and header, the user name and key fields, and the submit button.
    /// </summary>
    [MvxFragmentPresentationAttributeX(typeof(Core.ViewModels.RootNavigationViewModel), Resource.Id.content_frame, true)]
    public class AddAccountView : BaseFragment<AddAccountViewModel>
    {
        /// <summary>
        /// Used both as the converter's render size and as the icon's frame width and height, so
        /// the bitmap matches the view.
        /// </summary>
        private const int ImageSize = 62;
        /// <summary>
        /// Static, so one converter is shared by every instance of this screen.
        /// </summary>
        private static readonly ResourceSvgPathToImageConverter ImageConverter = new ResourceSvgPathToImageConverter(ImageSize, ImageSize, "other");

        private ImageViewX imageView;
        private TextViewX headerView;
        private TextInputEditTextX userNameEdit;
        private TextInputEditTextX secretKeyEdit;
        private ButtonX addButton;

        public override View GetFragmentView()
        {
            // The null context makes the layout create its own empty one. The child views are
            // bound through OnBindViewModel, not through this layout's context.
            var root = new RelativeLayoutX(Context!, (MvvmCross.Platforms.Android.Binding.BindingContext.MvxAndroidBindingContext)null);

            imageView = new ImageViewX(Context!);
            headerView = new TextViewX(Context!) { Style = HeaderStyle };
            userNameEdit = new TextInputEditTextX(Context!) { Style = EditStyle };
            // Keeps the user name to a single line.
            userNameEdit.SetSingleLine(true);
            secretKeyEdit = new TextInputEditTextX(Context!) { Style = EditStyle };
            secretKeyEdit.SetSingleLine(true);
            addButton = new ButtonX(Context!) { Style = StyleGuide.PrimaryButtonStyle };

            root.AddView(imageView);
            root.AddView(headerView);
            root.AddView(userNameEdit);
            root.AddView(secretKeyEdit);
            root.AddView(addButton);

            // Outer margin from the screen edges and before the button, and smaller spacing
            // between stacked views.
            int padding = 32;
            int paddingSmall = 16;
            // Stacks the views top to bottom. The icon is centred 32 below the top. The header and
            // both fields span the width minus 32 on each side, with 16 between them, and each
            // field is 40 high. The button is centred 32 below the key field, 200 wide and 50
            // high.
            ConstrainLayout(root, () =>
                imageView.Frame.Top == root.Frame.Top + padding &&
                GetCenterX(imageView.Frame) == GetCenterX(root.Frame) &&
                imageView.Frame.Width == ImageSize &&
                imageView.Frame.Height == ImageSize &&
                headerView.Frame.Top == imageView.Frame.Bottom + paddingSmall &&
                headerView.Frame.Left == root.Frame.Left + padding &&
                headerView.Frame.Right == root.Frame.Right - padding &&
                userNameEdit.Frame.Top == headerView.Frame.Bottom + paddingSmall &&
                userNameEdit.Frame.Left == root.Frame.Left + padding &&
                userNameEdit.Frame.Right == root.Frame.Right - padding &&
                userNameEdit.Frame.Height == 40 &&
                secretKeyEdit.Frame.Top == userNameEdit.Frame.Bottom + paddingSmall &&
                secretKeyEdit.Frame.Left == root.Frame.Left + padding &&
                secretKeyEdit.Frame.Right == root.Frame.Right - padding &&
                secretKeyEdit.Frame.Height == 40 &&
                addButton.Frame.Top == secretKeyEdit.Frame.Bottom + padding &&
                GetCenterX(addButton.Frame) == GetCenterX(root.Frame) &&
                addButton.Frame.Width == 200 &&
                addButton.Frame.Height == 50);

            return root;
        }

        /// <summary>
        /// Background is left unset, so the header keeps its default background.
        /// </summary>
        private static XStyle HeaderStyle { get; } = new()
        {
            Size = 16,
            Text = ColorGuide.Black
        };

        /// <summary>
        /// A white field with black text and a grey hint, with the text at 16 dips.
        /// </summary>
        private static XStyle EditStyle { get; } = new()
        {
            Size = 16,
            Text = ColorGuide.Black,
            TextHint = ColorGuide.GrayMid,
            Background = ColorGuide.White
        };

        protected override void OnBindViewModel(MvxFluentBindingDescriptionSet<BaseFragment<AddAccountViewModel>, AddAccountViewModel> bindingSet)
        {
            // The view model supplies a resource name, and the converter turns it into the bitmap
            // assigned to Image.
            bindingSet.Bind(imageView).For(p => p.Image).To(vm => vm.ImageName).WithConversion(ImageConverter);
            bindingSet.Bind(headerView).For(p => p.Text).To(vm => vm.HintText);
            bindingSet.Bind(userNameEdit).For(p => p.Hint).To(vm => vm.UserEditHintText);
            // The text fields bind to the nested account fields view model rather than to
            // properties of AddAccountViewModel itself.
            bindingSet.Bind(userNameEdit).For(p => p.Text).To(vm => vm.AccountEditFieldsViewModel.UserName);
            bindingSet.Bind(secretKeyEdit).For(p => p.Hint).To(vm => vm.SecretKeyEditHint);
            bindingSet.Bind(secretKeyEdit).For(p => p.Text).To(vm => vm.AccountEditFieldsViewModel.SecretKey);
            bindingSet.Bind(addButton).For(p => p.Text).To(vm => vm.ButtonText);
            // With no For, the button's default binding target takes the command, so a click runs
            // AddAccountCommand.
            bindingSet.Bind(addButton).To(vm => vm.AddAccountCommand);
        }
    }
}
