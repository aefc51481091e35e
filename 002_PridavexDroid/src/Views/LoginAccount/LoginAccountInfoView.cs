/*
 * A row with an icon, a title and a smaller hint line under the title, bound to a
 * LoginAccountUserInfoViewModel that the parent supplies as DataContext. The constructor adds the
 * three children, constrains them and calls Bind. Bind connects Title, Hint and IconPath, with the
 * icon converted by the shared ImageConverter, and then applies the two text styles.
 */
using System.Linq.Expressions;
using Android.Content;
using Pridavex.Core.Resources.Styles;
using Pridavex.Core.ViewModels;
using Pridavex.Droid.CustomUI;
using Pridavex.UI.Converters;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using static EasyLayout.Droid.EasyLayout;

namespace Pridavex.Droid.Views.LoginAccount;

public class LoginAccountInfoView : RelativeLayoutX
{
    private ImageViewX imageView;
    private TextViewX textView;
    private TextViewX hintView;
    const int imageSize = 24;
    
    public LoginAccountInfoView(Context context, MvxAndroidBindingContext bindingContext) 
        : base(context, bindingContext)
    {
        
        imageView = new(context);
        textView = new(context);
        hintView = new(context);
        
        AddView(imageView);
        AddView(textView);
        AddView(hintView);
        
        InitializeConstraints(this);
        Bind();
    }

    /// <summary>
    /// Places a 24-square icon 3 below the top and 32 in from the left. The title and hint both
    /// start at the icon's right plus 16, which is 32 + 24 + 16 = 72 from root's left. The hint
    /// sits directly under the title.
    /// </summary>
    public void InitializeConstraints(RelativeLayoutX root)
    {
        int padding = 16;
        int paddingLong = 32;

        ConstrainLayout(root, () =>
            imageView.Frame.Top == root.Frame.Top + 3 &&
            imageView.Frame.Left == root.Frame.Left + paddingLong &&
            imageView.Frame.Width == imageSize &&
            imageView.Frame.Height == imageSize &&
            textView.Frame.Top == root.Frame.Top &&
            textView.Frame.Left == imageView.Frame.Right + padding &&
            textView.Frame.Right == root.Frame.Right - padding &&
            hintView.Frame.Top == textView.Frame.Bottom &&
            hintView.Frame.Left == imageView.Frame.Right + padding &&
            hintView.Frame.Right == root.Frame.Right
        );
        
    }
    /// <summary>
    /// Everything here resolves against the DataContext the parent assigns, so the texts and the
    /// icon stay empty until that object is set.
    /// </summary>
    public void Bind()
    {
        var bindingSet = this.CreateBindingSet<LoginAccountInfoView, LoginAccountUserInfoViewModel>();
        
        bindingSet.Bind(textView)
            .For(x => x.Text)
            .To(m => m.Title);
        
        bindingSet.Bind(hintView)
            .For(x => x.Text)
            .To(m => m.Hint);
        
        bindingSet.Bind(imageView)
            .For(p => p.Image)
            .To(m => m.IconPath)
            .WithConversion(ImageConverter);
        
        bindingSet.Apply();
        
        textView.Style = new XStyle
        {
            Size = 16,
            Text = ColorGuide.GrayDark,
            Background = ColorGuide.Transparent,
            BackgroundPressed = ColorGuide.Transparent
        };
        
        hintView.Style = new XStyle
        {
            Size = 12,
            Text = ColorGuide.GrayMid,
            Background = ColorGuide.Transparent,
            BackgroundPressed = ColorGuide.Transparent
        };
    }
    /// <summary>
    /// Static, so it exists before the constructor calls Bind. Both of its arguments are imageSize,
    /// which matches the icon frame.
    /// </summary>
    public static readonly ResourceSvgPathToImageConverter ImageConverter = new(imageSize, imageSize);
}
