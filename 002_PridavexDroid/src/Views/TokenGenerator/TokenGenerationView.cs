/*
 * Shows the current one-time code with a countdown bar, a tap-to-copy area, an on-demand password
 * button and the account's icon, name and issuer. GetFragmentView builds the views, then lays them
 * out and styles them through Initialize, and binds the code and the two click commands.
 * OnBindViewModel adds the text, image and visibility bindings. Each time a non-empty code arrives
 * through UpdatableCode, AnimateCountdownProgress restarts the bar from the view model's progress
 * and runs it to full over the view model's duration. One flag, IsGetPasswordButtonVisible,
 * switches between showing the button and showing the code, bar and copy hint.
 */
using System;

using Android.Animation;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using EasyLayout.Droid;
using Pridavex.Core.Resources.Styles;
using Pridavex.Core.ViewModels.TokenGeneration;
using Pridavex.UI.Converters;
using Pridavex.Droid.CustomUI;
using Pridavex.Droid.Infrastructure;
using Pridavex.Droid.Infrastructure.Extensions;
using Pridavex.Droid.Misc.MvvmCross;
using Pridavex.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Plugin.Visibility;

namespace Pridavex.Droid.Views.TokenGenerator
{
    [MvxFragmentPresentationAttributeX(typeof(Core.ViewModels.RootNavigationViewModel), Resource.Id.content_frame, true)]
    public class TokenGenerationView : BaseFragment<TokenGenerationViewModel>
    {
        /// <summary>
        /// Scales seconds into bar steps. With a 30 second expiry the bar's Max is 30 * 200 = 6000,
        /// giving the animator many fine steps per second.
        /// </summary>
        private const int ProgressMultiplier = 200;

        private TextViewX tokenView;
        private TextViewX tapToCopyView;
        private ImageViewX imageView;
        private TextViewX userNameView;
        private TextViewX issuerServiceCaption;
        private ProgressBarX progress;
        private RelativeLayoutX progressContainer;
        private RelativeLayoutX userInfoContainer;
        /// <summary>
        /// Backing field for UpdatableCode, which is bound to the view model's CurrentCode.
        /// </summary>
        private string updatableCode;
        private ButtonX getPasswordButton;

        #region FragmentView

        public override View GetFragmentView()
        {
            // LayoutTransition animates the layout when children are shown or hidden, as when the
            // visibility bindings swap the code for the password button.
            var root = new RelativeLayoutX(Context)
            {
                LayoutTransition = new LayoutTransition()
            };

            // The whole container is the tap target for CopyClickCommand. The hint inside it is
            // left non-clickable so that taps on it reach the container.
            progressContainer = new RelativeLayoutX(Context)
            {
                Clickable = true
            };
            progressContainer.SetPaddings((int)DimensionHelper.DpToPixels(8));

            userInfoContainer = new RelativeLayoutX(Context);


            tokenView = new TextViewX(Context)
            {
                TextAlignment = TextAlignment.Center
            };

            issuerServiceCaption = new TextViewX(Context);
            tapToCopyView = new TextViewX(Context)
            {
                TextAlignment = TextAlignment.Center,    
                Clickable = false
            };
            imageView = new ImageViewX(Context);
            userNameView = new TextViewX(Context);
            getPasswordButton = new ButtonX(Context);
            getPasswordButton.SetPaddings((int)DimensionHelper.DpToPixels(6));
            // Max reads ViewModel.ExpirationTimeInSec, so the view model must already be set when
            // the view is built. ScaleY draws the horizontal bar three times thicker without
            // changing its layout height.
            progress = new ProgressBarX(Context, null, Android.Resource.Attribute.ProgressBarStyleHorizontal)
            {
                Max = ViewModel.ExpirationTimeInSec * ProgressMultiplier,
                ScaleY = 3
            };

            userInfoContainer.AddView(imageView);
            userInfoContainer.AddView(userNameView);
            userInfoContainer.AddView(issuerServiceCaption);
            root.AddView(userInfoContainer);
            root.AddView(tokenView);

            progressContainer.AddView(progress);
            progressContainer.AddView(tapToCopyView);
            progressContainer.AddView(getPasswordButton);
            root.AddView(progressContainer);

            // Runs after every child is created and added, since the constraints and ApplyStyles
            // reference all of these fields.
            Initialize(root);
            
            var set = this.CreateBindingSet<TokenGenerationView, TokenGenerationViewModel>();
            // Binding the fragment's own UpdatableCode to CurrentCode makes each new code restart
            // the countdown through the setter.
            set.Bind(this).For(x => x.UpdatableCode).To(m => m.CurrentCode);

            set.Bind(progressContainer).For(x => x.BindClick()).To(m => m.CopyClickCommand);
            set.Bind(getPasswordButton).For(x => x.BindClick()).To(m => m.GetOnDemandButtonCommand);


            set.Apply();
            return root;
        }

        #endregion

        #region Constraints

        private readonly int progressContainerHeight = 200;
        private readonly int progressContainerHeightMargin = 40;
        private readonly int tokenViewHeightPadding = 50;

        public TokenGenerationView() : base()
        {
        }

        public void Initialize(RelativeLayoutX root)
        {
            // Places the bar inside the 200-high container at (200 - 30) / 2 = 85 from its top,
            // with the bar 10 high and the hint 20 below it.
            var progressTopPadding = (progressContainerHeight - 30) / 2;

            // The container is centered vertically in the root. The code fills the space from 50
            // below the root's top down to the container, and the user info block starts right
            // under the container.
            root.ConstrainLayout(() =>
                tokenView.Frame.Top == root.Frame.Top + tokenViewHeightPadding &&
                tokenView.Frame.Bottom == progressContainer.Frame.Top &&
                tokenView.Frame.Left == root.Frame.Left &&
                tokenView.Frame.Right == root.Frame.Right &&


                progressContainer.Frame.GetCenterY() == root.Frame.GetCenterY() &&
                progressContainer.Frame.Height == progressContainerHeight &&
                progressContainer.Frame.Left == root.Frame.Left &&
                progressContainer.Frame.Right == root.Frame.Right &&

                userInfoContainer.Frame.Top == progressContainer.Frame.Bottom &&
                userInfoContainer.Frame.GetCenterX() == root.Frame.GetCenterX() &&
                userInfoContainer.Frame.Width == root.Frame.Width);


            // The password button is centered over the same area as the bar and the hint. The
            // visibility bindings show either the button or the bar and hint.
            progressContainer.ConstrainLayout(() =>
                progress.Frame.Top == progressContainer.Frame.Top + progressTopPadding &&
                progress.Frame.Height == 10 &&
                progress.Frame.Left == progressContainer.Frame.Left + 16 &&
                progress.Frame.Right == progressContainer.Frame.Right - 16 &&

                tapToCopyView.Frame.Top == progress.Frame.Bottom + 20 &&
                tapToCopyView.Frame.Left == progressContainer.Frame.Left +16 &&
                tapToCopyView.Frame.Right == progressContainer.Frame.Right - 16 &&
                
                getPasswordButton.Frame.GetCenterY() == progressContainer.Frame.GetCenterY() &&
                getPasswordButton.Frame.Left == progressContainer.Frame.Left +16 &&
                getPasswordButton.Frame.Right == progressContainer.Frame.Right - 16 &&
                getPasswordButton.Frame.Height == 44);
            

            // A 75 by 75 icon sits 40 below the container's top and 16 from its left edge. The
            // name and the issuer stack to its right, 8 apart.
            userInfoContainer.ConstrainLayout(() =>
                imageView.Frame.Left == userInfoContainer.Frame.Left+ 16 &&
                imageView.Frame.Top == userInfoContainer.Frame.Top + progressContainerHeightMargin &&
                imageView.Frame.Width == 75 &&
                imageView.Frame.Height == 75 &&

                userNameView.Frame.Left == imageView.Frame.Right + 16 &&
                userNameView.Frame.Right == userInfoContainer.Frame.Right - 16 &&
                userNameView.Frame.Top == imageView.Frame.Top + 8 &&

                issuerServiceCaption.Frame.Top == userNameView.Frame.Bottom + 8 &&
                issuerServiceCaption.Frame.Left == userNameView.Frame.Left &&
                issuerServiceCaption.Frame.Right == userInfoContainer.Frame.Right - 16);

            ApplyStyles();
        }

        public void ApplyStyles()
        {
            tokenView.Style = TokenStyle;
            tapToCopyView.Style = TapToCopyStyle;
            // The user name reuses the hint style: black text at size 16.
            userNameView.Style = TapToCopyStyle;
            issuerServiceCaption.Style = IssuerServiceCaptionNameStyle;
            progressContainer.Style = StyleGuide.SelectableBackgroundStyle;
            getPasswordButton.Style = StyleGuide.PrimaryButtonStyle;
        }

        #endregion

        #region Methods


        public string UpdatableCode
        {
            get => updatableCode;
            set
                {
                updatableCode = value;
                
                // An empty or null code leaves the bar as it is and starts no animation.
                if (!string.IsNullOrEmpty(updatableCode))
                {
                    AnimateCountdownProgress();
                }
            }
        }
        
        private static readonly LinearInterpolator LinearInterpolator = new LinearInterpolator();

        private void AnimateCountdownProgress()
        {   
            // ViewModel.Progress is scaled like Max. If Progress is 10 and Max is 6000, the bar
            // jumps to 2000 and then animates up to 6000.
            progress.Progress = ViewModel.Progress * ProgressMultiplier;
            // The animator drives the bar's progress property by name, from the value just set up
            // to Max.
            var animation = ObjectAnimator.OfInt(progress, "progress", new int[] { progress.Progress, progress.Max});
                // The duration is truncated to whole milliseconds. The linear interpolator keeps
                // the fill rate constant.
                var dur = (int) ViewModel.Duration.TotalMilliseconds;
            animation.SetDuration(dur);
            animation.SetInterpolator(LinearInterpolator);
            animation.Start();
        }

        #endregion

        private static readonly Misc.MvvmCross.MvxVisibilityValueConverter BooleanVisibilityConverter = new Misc.MvvmCross.MvxVisibilityValueConverter();

        private static readonly MvxInvertedVisibilityValueConverter InverseBooleanVisibilityConverter = new MvxInvertedVisibilityValueConverter();

        protected override void OnBindViewModel(MvxFluentBindingDescriptionSet<BaseFragment<TokenGenerationViewModel>, TokenGenerationViewModel> bindingSet)
        {
            bindingSet.Bind(tokenView).For(x => x.Text).To(m => m.CurrentCode);
            bindingSet.Bind(tapToCopyView).For(x => x.Text).To(m => m.TapActionString);
            // A new converter is created for this binding, sizing the image 75 by 75 to match the
            // icon's layout.
            bindingSet.Bind(imageView).For(x => x.Image).To(m => m.ImageUrl).WithConversion(new ResourceSvgPathToImageConverter(75, 75, "other"));
            bindingSet.Bind(userNameView).For(x => x.Text).To(m => m.UserName);
            bindingSet.Bind(issuerServiceCaption).For(x => x.Text).To(m => m.IssuerService);
            bindingSet.Bind(getPasswordButton).For(x => x.Text).To(m => m.GetPasswordButtonName );
            // All four visibility bindings read IsGetPasswordButtonVisible. The button uses the
            // plain converter, and the code, bar and hint use the inverted one, so the two groups
            // switch against each other.
            bindingSet.Bind(getPasswordButton).For("Visibility").To(m => m.IsGetPasswordButtonVisible).WithConversion(BooleanVisibilityConverter);
            bindingSet.Bind(tokenView).For("Visibility").To(m => m.IsGetPasswordButtonVisible).WithConversion(InverseBooleanVisibilityConverter);
            bindingSet.Bind(progress).For("Visibility").To(m => m.IsGetPasswordButtonVisible).WithConversion(InverseBooleanVisibilityConverter);
            bindingSet.Bind(tapToCopyView).For("Visibility").To(m => m.IsGetPasswordButtonVisible).WithConversion(InverseBooleanVisibilityConverter);
        }

        private static XStyle TokenStyle { get; } = new XStyle() { Text = ColorGuide.Black, Size = 62,};
        private static XStyle TapToCopyStyle { get; } = new XStyle() { Text = ColorGuide.Black, Size = 16 };
        private static XStyle IssuerServiceCaptionNameStyle { get; } = new XStyle() { Text = ColorGuide.TextCaption, Size = 16 };
    }
}
