/*
 * Adapts the shared drawing code to Android. Sizes are multiplied by the integer screen scale. The
 * canvas it creates keeps only a size and returns itself as the image. ToPlatformImage then yields
 * a blank ARGB bitmap of that image's size times the given scale.
 */
using Android.Graphics;
using NGraphics;
using Pridavex.Core.Services.Graphics;
using Size = NGraphics.Size;

namespace Pridavex.Droid.Services
{
    /// <summary>
    /// Turns drawn images into Android bitmaps of the scaled size.
    /// </summary>
    public class AndroidImageAdapter : IImageAdapter
    {
        public AndroidImageAdapter(int screenScale)
        {
            ScreenScale = screenScale;
        }

        public int ScreenScale { get; }

        public IPlatform Platform { get; } = new AndroidPlatform();

        public Size ToPlatformSize(Size size) => new Size(size.Width * ScreenScale, size.Height * ScreenScale);

        public object ToPlatformImage(IImage image, float scale)
        {
            // The size is truncated toward zero but each side is kept at least 1 pixel, because a
            // zero-sized bitmap cannot be created. For example, width 10.7 at scale 0.05 gives 0,
            // which becomes 1.
            var width = Math.Max(1, (int)(image.Size.Width * scale));
            var height = Math.Max(1, (int)(image.Size.Height * scale));
            return Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
        }

        private class AndroidPlatform : IPlatform
        {
            /// <summary>
            /// The scale argument is ignored, so the canvas keeps the size it was given.
            /// </summary>
            public IImageCanvas CreateImageCanvas(Size size, double scale = 1.0) => new ImageCanvas(size);
        }

        private class ImageCanvas : IImageCanvas, IImage
        {
            public ImageCanvas(Size size)
            {
                Size = size;
            }

            public Size Size { get; }

            public IImage GetImage() => this;
        }
    }
}
