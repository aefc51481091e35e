using Android.Graphics;
using Android.Widget;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.Target;
using Pridavex.Core.Services.Interfaces;

namespace Pridavex.Droid.CustomUI.Bindings
{
    /// <summary>
    /// Shows the embedded SVG named by the bound path, sized to the image view.
    /// </summary>
    public class ResourceSvgPathToImageTargetBinding : MvxAndroidTargetBinding<ImageView, string>
    {
        public ResourceSvgPathToImageTargetBinding(ImageView target) : base(target) { }

        protected override void SetValueImpl(ImageView view, string path)
        {
            var image = Mvx.IoCProvider.Resolve<IImageService>().GetImageFromSvgResource(path, view.Width, view.Height) as Bitmap;
            view.SetImageBitmap(image);
        }
    }
}
