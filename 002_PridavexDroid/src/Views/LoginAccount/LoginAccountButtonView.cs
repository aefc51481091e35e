/*
 * A reusable tappable tile: an image button above a centred caption, laid out with EasyLayout and
 * driven by a LoginAccountButtonViewModel that arrives as DataContext. The constructor builds and
 * adds both children and applies the constraints. Bind then attaches the caption text and the
 * image, which the shared ImageConverter converts from a path. A second binding set wires the
 * button's click to TapCommand.
 */
using System;
using System.Linq.Expressions;
using Android.Content;
using Pridavex.Core.Resources.Styles;
using Pridavex.Core.ViewModels;
using Pridavex.Droid.CustomUI;
using Pridavex.UI.Converters;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using EasyLayout.Droid;
using static EasyLayout.Droid.EasyLayout;

namespace Pridavex.Droid.Views.LoginAccount;

public class LoginAccountButtonView : RelativeLayoutX
{
    const int HintHeight = 30;
    private ImageButtonX button;
    private TextViewX hintView;
    const int ImageSize = 110;

    public LoginAccountButtonView(Context context, MvxAndroidBindingContext bindingContext)
        : base(context, bindingContext)
    {
        button = new(context) { Clickable = true };
        // Resolves the theme's selectableItemBackground to a drawable id and uses it as the button
        // background, so taps show touch feedback. GetResourceId falls back to 0 when the
        // attribute is absent. Recycle returns the TypedArray once the id has been read.
        var attributes = new[] { Android.Resource.Attribute.SelectableItemBackground };
        var attributeResults = context.ObtainStyledAttributes(attributes);
        var rippleDrawable = attributeResults.GetResourceId(0, 0);
        button.SetBackgroundResource(rippleDrawable);
        attributeResults.Recycle();

        hintView = new(context) { TextAlignment = Android.Views.TextAlignment.Center };

        AddView(button);
        AddView(hintView);
        
        InitializeConstraints(this);
        Bind();

        this.CreateBindingSet<LoginAccountButtonView, LoginAccountButtonViewModel>()
            .Bind(button)
            .For(x => x.BindClick())
            .To(m => m.TapCommand).Apply();
    }
    
    /// <summary>
    /// Lays out from the bottom up, with padding 16. The caption's bottom is 16 above root's bottom
    /// and the caption is 30 high. The button ends padding/2 = 8 above it and is 110 square and
    /// centred, so the pair takes 16 + 30 + 8 + 110 = 164 measured from root's bottom.
    /// </summary>
    public void InitializeConstraints(RelativeLayoutX root)
    {
        int padding = 16;

        ConstrainLayout(root, () =>
            button.Frame.Bottom == hintView.Frame.Top - padding / 2 &&
            GetCenterX(button.Frame) == GetCenterX(root.Frame) &&
            button.Frame.Width == ImageSize &&
            button.Frame.Height == ImageSize &&
            hintView.Frame.Bottom == root.Frame.Bottom - padding &&
            GetCenterX(hintView.Frame) == GetCenterX(root.Frame) &&
            hintView.Frame.Height == HintHeight);
    }
    
    private void Bind()
    {
        var bindingSet = this.CreateBindingSet<LoginAccountButtonView, LoginAccountButtonViewModel>();
        
        bindingSet.Bind(hintView)
            .For(x => x.Text)
            .To(m => m.HintText);
        
        bindingSet.Bind(button)
            .For(p => p.ButtonImage)
            .To(m => m.ButtonImagePath)
            .WithConversion(ImageConverter);
        
        bindingSet.Apply();

        hintView.Style = new XStyle
        {
            Size = 21,
            Text = ColorGuide.GrayDark,
            Background = ColorGuide.Transparent,
            BackgroundPressed = ColorGuide.Transparent
        };
    }
    
    /// <summary>
    /// Static, so it is initialised before any constructor runs and calls Bind. Both of its
    /// arguments are ImageSize, the same value that fixes the button frame.
    /// </summary>
    public static readonly ResourceSvgPathToImageConverter ImageConverter = new(ImageSize, ImageSize);
}
