/*
 * A list row holder for one account. It finds its child views by resource id in the inflated row,
 * wires a tap on the whole row to SelectionCommand, and binds the children to a MainListItem once
 * a data context arrives. The commands are plain properties set from outside. SelectionCommand is
 * read at tap time, so it may be assigned after construction.
 */
using System.Windows.Input;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Pridavex.Core.ViewModels.Main;
using Pridavex.Droid.CustomUI;
using Pridavex.Droid.Misc.MvvmCross;
using Pridavex.UI.Converters;

namespace Pridavex.Droid.Views.Main;

/// <summary>
/// One account row: icon, service name, user name, the service domain when it is shown, and the
/// reorder handle; a tap selects the account.
/// </summary>
public class AccountView : MvxRecyclerViewHolder
{
    private const int ImageSize = 40;

    /// <summary>
    /// Public and static, so one converter is shared by all rows and renders icons at 40 by 40.
    /// </summary>
    public static readonly ResourceSvgPathToImageConverter ImageConverter = new ResourceSvgPathToImageConverter(ImageSize, ImageSize, "other");

    private readonly ImageViewX imageView;
    private readonly TextViewX serviceNameView;
    private readonly TextViewX userNameView;
    private readonly TextViewX serviceDomainView;

    public AccountView(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
    {
        imageView = itemView.FindViewById<ImageViewX>(Resource.Id.ivAccountImage);
        serviceNameView = itemView.FindViewById<TextViewX>(Resource.Id.tvServiceName);
        userNameView = itemView.FindViewById<TextViewX>(Resource.Id.tvUserName);
        serviceDomainView = itemView.FindViewById<TextViewX>(Resource.Id.tvServiceDomain);
        // Exposed as a plain View; its visibility is bound to IsReorderButtonVisible.
        ReorderButton = itemView.FindViewById<View>(Resource.Id.ivReorder);

        itemView.Click += (sender, args) =>
        {
            // The row's current DataContext, the bound item, is the parameter. Nothing runs when
            // no command is set or CanExecute returns false.
            if (SelectionCommand?.CanExecute(DataContext) == true)
                SelectionCommand.Execute(DataContext);
        };

        Bind();
    }

    /// <summary>
    /// Used when the runtime re-creates the holder from a Java handle. This path finds no views,
    /// adds no click handler and sets up no bindings.
    /// </summary>
    public AccountView(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
    {
    }

    public ICommand SelectionCommand { get; set; }

    public ICommand EditCommand { get; set; }

    public ICommand DeleteCommand { get; set; }

    public View ReorderButton { get; }

    private void Bind()
    {
        // DelayBind defers creating the bindings until a data context is set, so a row built
        // before its item is assigned still binds.
        this.DelayBind(() =>
        {
            var set = this.CreateBindingSet<AccountView, MainListItem>();
            set.Bind(imageView).For(p => p.Image).To(m => m.ImageName).WithConversion(ImageConverter);
            set.Bind(serviceNameView).For(p => p.Text).To(m => m.ServiceName);
            set.Bind(userNameView).For(p => p.Text).To(m => m.UserName);
            set.Bind(serviceDomainView).For(p => p.Text).To(m => m.ServiceDomain);
            // Visibility is bound by name. False makes the view Gone, so it takes no space in the
            // row; the same applies to the reorder handle below.
            set.Bind(serviceDomainView).For("Visibility").To(m => m.IsServiceDomainVisible).WithConversion(new MvxVisibilityValueConverter());
            set.Bind(ReorderButton).For("Visibility").To(m => m.IsReorderButtonVisible).WithConversion(new MvxVisibilityValueConverter());
            set.Apply();
        });
    }
}
