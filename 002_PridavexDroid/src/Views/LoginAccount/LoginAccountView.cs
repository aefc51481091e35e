/*
 * An activity that builds a portrait confirmation screen. It has an avatar header with a company
 * name, three info rows, an expiry text, and a container holding two button tiles. OnCreate
 * creates the views, inflates login_auth_activity, adds everything under its login_root layout and
 * lays it out in three EasyLayout passes, one for each parent. OnBindViewModel passes each row and
 * tile its own child view model through DataContext, and switches between the expiry text and the
 * tiles on IsTimeExpired. The screen is kept on from OnCreate until OnDestroy.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using EasyLayout.Droid;
using Pridavex.Core;
using Pridavex.Core.Infrastructure.Enums;
using Pridavex.Core.Resources.Styles;
using Pridavex.Core.ViewModels;
using Pridavex.Droid.CustomUI;
using Pridavex.Droid.Misc.MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Plugin.Visibility;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;

using static EasyLayout.Droid.EasyLayout;

namespace Pridavex.Droid.Views.LoginAccount;

[MvxActivityPresentation(
    ViewType = typeof(LoginAccountView),
    ViewModelType = typeof(LoginAccountViewModel))]
[Activity(Theme ="@style/Confirmation.Theme", ScreenOrientation = ScreenOrientation.Portrait)]
public class LoginAccountView : BaseActivity<LoginAccountViewModel>
{
    private RelativeLayoutX avatarContainer;
    private CircleImageView avatarImageView;
    private TextViewX companyNameView;
    private TextViewX timeExpiredTextView;

    private LoginAccountInfoView userInfoView;
    private LoginAccountInfoView locationInfoView;
    private LoginAccountInfoView timeInfoView;

    private RelativeLayoutX actionsContainer;
    private LoginAccountButtonView denyButtonView;
    private LoginAccountButtonView allowButtonView;

    readonly int avatarContainerHeight = 220;
    readonly int infoViewHeight = 40;
    bool isTallScreen;
    const int bottomPaddingBase = 10;
    /// <summary>
    /// Gap below the actions container. It starts equal to bottomPaddingBase, which also separates
    /// the header from the first info row.
    /// </summary>
    int bottomPadding = bottomPaddingBase;
    const int AvatarImageSize = 100;

    protected override void OnCreate(Bundle? bundle)
    {
        base.OnCreate(bundle);

        // The views exist before SetContentView, which binds them.
        avatarContainer = new RelativeLayoutX(this);
        avatarImageView = new CircleImageView(this);
        companyNameView = new TextViewX(this);
        timeExpiredTextView = new TextViewX(this);
        // Rows and tiles are created with a null binding context; their data arrives once
        // OnBindViewModel binds each one's DataContext.
        userInfoView = new LoginAccountInfoView(this, null);
        locationInfoView = new LoginAccountInfoView(this, null);
        timeInfoView = new LoginAccountInfoView(this, null);
        actionsContainer = new RelativeLayoutX(this);
        denyButtonView = new LoginAccountButtonView(this, null);
        allowButtonView = new LoginAccountButtonView(this, null);

        SetContentView(Pridavex.Droid.Resource.Layout.login_auth_activity);

        // If the inflated layout has no login_root, root is null and the AddView calls below fail.
        var root = FindViewById<RelativeLayoutX>(Pridavex.Droid.Resource.Id.login_root);
        // Children go into their containers first, and everything is attached before
        // InitializeConstraints places each view against its parent.
        avatarContainer.AddView(avatarImageView);
        avatarContainer.AddView(companyNameView);
        actionsContainer.AddView(denyButtonView);
        actionsContainer.AddView(allowButtonView);
        root.AddView(avatarContainer);
        root.AddView(userInfoView);
        root.AddView(locationInfoView);
        root.AddView(timeInfoView);
        root.AddView(timeExpiredTextView);
        root.AddView(actionsContainer);
        InitializeConstraints(root);
        // Keeps the display awake while this activity exists; OnDestroy clears the same flag.
        Window!.SetFlags(Android.Views.WindowManagerFlags.KeepScreenOn,
            Android.Views.WindowManagerFlags.KeepScreenOn);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Window!.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
    }

    /// <summary>
    /// Sets up three layout passes. In root, the header fills the top 220. Info rows start at 220 +
    /// 10 = 230 and are each 40 high with 5 between them, spanning 230–270, 275–315 and 320–360.
    /// The expiry text starts 32 lower, at 392, and is 30 high. The actions container is 220 high,
    /// is pinned bottomPadding (10) above root's bottom, and is not tied to the rows.
    /// </summary>
    public void InitializeConstraints(RelativeLayoutX root)
    {
        int padding = 16;
        int paddingLong = 32;

        int avatarImageSize = AvatarImageSize;

        ConstrainLayout(root, () =>
            avatarContainer.Frame.Top == root.Frame.Top &&
            avatarContainer.Frame.Height == avatarContainerHeight &&
            avatarContainer.Frame.Left == root.Frame.Left &&
            avatarContainer.Frame.Right == root.Frame.Right &&
            userInfoView.Frame.Top == avatarContainer.Frame.Bottom + bottomPaddingBase &&
            userInfoView.Frame.Left == root.Frame.Left &&
            userInfoView.Frame.Right == root.Frame.Right &&
            userInfoView.Frame.Height == infoViewHeight &&
            locationInfoView.Frame.Top == userInfoView.Frame.Bottom + 5 &&
            locationInfoView.Frame.Left == root.Frame.Left &&
            locationInfoView.Frame.Right == root.Frame.Right &&
            locationInfoView.Frame.Height == infoViewHeight &&
            timeInfoView.Frame.Top == locationInfoView.Frame.Bottom + 5 &&
            timeInfoView.Frame.Left == root.Frame.Left &&
            timeInfoView.Frame.Right == root.Frame.Right &&
            timeInfoView.Frame.Height == infoViewHeight &&
            actionsContainer.Frame.Bottom == root.Frame.Bottom - bottomPadding &&
            actionsContainer.Frame.Height == 220 &&
            actionsContainer.Frame.Left == root.Frame.Left &&
            actionsContainer.Frame.Right == root.Frame.Right &&
            timeExpiredTextView.Frame.Top == timeInfoView.Frame.Bottom + paddingLong &&
            timeExpiredTextView.Frame.Height == 30 &&
            timeExpiredTextView.Frame.Left == root.Frame.Left &&
            timeExpiredTextView.Frame.Right == root.Frame.Right
        );

        // Inside the header, the 100-square avatar sits 16 below the top and is centred. The
        // company name starts 16 below the avatar, at 132, is inset 16 on each side and stretches
        // to the header's bottom at 220, which gives it a height of 88.
        ConstrainLayout(avatarContainer, () => 
            avatarImageView.Frame.Top == avatarContainer.Frame.Top + padding &&
            GetCenterX(avatarImageView.Frame) == GetCenterX(avatarContainer.Frame) &&
            avatarImageView.Frame.Width == avatarImageSize &&
            avatarImageView.Frame.Height == avatarImageSize &&
            companyNameView.Frame.Top == avatarImageView.Frame.Bottom + padding &&
            companyNameView.Frame.Left == avatarContainer.Frame.Left + padding &&
            companyNameView.Frame.Right ==  avatarContainer.Frame.Right - padding &&
            companyNameView.Frame.Bottom == avatarContainer.Frame.Bottom  

        );
        
        int buttonWidth = 150;
        // The tiles are 150 wide and inset buttonPadding from opposite sides: 16, or 32 when
        // isTallScreen is true. Each fills the container's full 220 height, and the gap between
        // them is whatever width remains.
        int buttonPadding = isTallScreen ? paddingLong : padding;
        ConstrainLayout(actionsContainer, () => 
            denyButtonView.Frame.Top == actionsContainer.Frame.Top &&
            denyButtonView.Frame.Bottom == actionsContainer.Frame.Bottom &&
            denyButtonView.Frame.Left == actionsContainer.Frame.Left + buttonPadding &&
            denyButtonView.Frame.Width == buttonWidth &&
            allowButtonView.Frame.Top == actionsContainer.Frame.Top &&
            allowButtonView.Frame.Bottom == actionsContainer.Frame.Bottom &&
            allowButtonView.Frame.Right == actionsContainer.Frame.Right - buttonPadding &&
            allowButtonView.Frame.Width == buttonWidth
        );
    }

    protected override void OnBindViewModel(MvxFluentBindingDescriptionSet<BaseActivity<LoginAccountViewModel>, LoginAccountViewModel> bindingSet)
    {
        // Every binding and style below sits inside this check, so for any other App.Platform
        // value the views stay unbound and unstyled.
        if (App.Platform == Platform.Android)
        {
            bindingSet.Bind(avatarImageView)
                .For(x => x.ImageUrl)
                .To(m => m.ImageUrl);

            bindingSet.Bind(companyNameView)
                .For(x => x.Text)
                .To(m => m.CompanyName);

            // Each DataContext binding supplies the object that the row's or tile's own binding
            // set reads its properties from.
            bindingSet.Bind(userInfoView)
                .For(x => x.DataContext)
                .To(m => m.UserInfoViewModel);

            bindingSet.Bind(locationInfoView)
                .For(x => x.DataContext)
                .To(m => m.LocationInfoViewModel);

            bindingSet.Bind(timeInfoView)
                .For(x => x.DataContext)
                .To(m => m.TimeInfoViewModel);

            bindingSet.Bind(denyButtonView)
                .For(x => x.DataContext)
                .To(m => m.DenyButtonViewModel);

            bindingSet.Bind(allowButtonView)
                .For(x => x.DataContext)
                .To(m => m.AllowButtonViewModel);

            bindingSet.Bind(timeExpiredTextView)
                .For(x => x.Text)
                .To(m => m.TimeExpiredText);

            
            // Both visibility bindings read IsTimeExpired. The actions container goes through the
            // MvvmCross inverted converter, which hides it while the flag is true, so the tiles
            // disappear once time has expired.
            bindingSet.Bind(timeExpiredTextView)
                .For("Visibility")
                .To(m => m.IsTimeExpired)
                .WithConversion(BooleanVisibilityConverter);

            bindingSet.Bind(actionsContainer)
                .For("Visibility")
                .To(m => m.IsTimeExpired)
                .WithConversion(InverseBooleanVisibilityConverter);

            avatarContainer.Style = new XStyle
            {
                Background = new XColor(96, 125, 139),
                BackgroundPressed = ColorGuide.Transparent
            };

            companyNameView.Style = new XStyle
            {
                Text = ColorGuide.GrayLight,
                Size = 32
            };

            userInfoView.Style = new XStyle
            {
                Background = ColorGuide.Transparent,
                BackgroundPressed = ColorGuide.Transparent
            };
        }
    }

    /// <summary>
    /// Static converter instances, shared by every instance of this activity and used only by the
    /// two visibility bindings.
    /// </summary>
    static readonly Pridavex.Droid.Misc.MvvmCross.MvxVisibilityValueConverter BooleanVisibilityConverter = new();
    static readonly MvxInvertedVisibilityValueConverter InverseBooleanVisibilityConverter = new();
}
