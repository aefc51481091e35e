// Stand-in for Glide image loading: nothing is downloaded; the image view remembers the URL it was asked to load.
using Android.Content;
using Android.Widget;

namespace Bumptech.Glide
{
    public static class Glide
    {
        public static RequestManager With(Context context) => new();
    }

    public class RequestManager : Java.Lang.Object
    {
        public RequestBuilder Load(string url) => new(url);
    }

    public class RequestBuilder : Java.Lang.Object
    {
        internal RequestBuilder(string url) => Url = url;

        public string Url { get; }

        public Request.RequestOptions Options { get; private set; }

        public RequestBuilder Apply(Request.RequestOptions options)
        {
            Options = options;
            return this;
        }

        /// <summary>
        /// The applied options play no part here, whereas Glide would transform the loaded image
        /// with them.
        /// </summary>
        public void Into(ImageView view) => view.LoadedUrl = Url;
    }
}

namespace Bumptech.Glide.Request
{
    public class RequestOptions : Java.Lang.Object
    {
        private RequestOptions(Load.ITransformation transformation) => Transformation = transformation;

        public Load.ITransformation Transformation { get; }

        public static RequestOptions BitmapTransform(Load.ITransformation transformation) => new(transformation);
    }
}

namespace Bumptech.Glide.Load
{
    public interface ITransformation { }
}

namespace Bumptech.Glide.Load.Engine.BitmapRecycle
{
    public interface IBitmapPool { }
}

namespace Bumptech.Glide.Load.Resource.Bitmap
{
    public abstract class BitmapTransformation : Java.Lang.Object, ITransformation
    {
        protected abstract global::Android.Graphics.Bitmap Transform(Engine.BitmapRecycle.IBitmapPool pool, global::Android.Graphics.Bitmap toTransform, int outWidth, int outHeight);
    }

    /// <summary>
    /// Gives a square bitmap of the smaller side.
    /// </summary>
    public class CircleCrop : BitmapTransformation
    {
        protected override global::Android.Graphics.Bitmap Transform(Engine.BitmapRecycle.IBitmapPool pool, global::Android.Graphics.Bitmap toTransform, int outWidth, int outHeight)
        {
            var side = Math.Min(outWidth, outHeight);
            // The bitmap is blank: the source is ignored, unlike Glide, which draws it
            // center-cropped inside a circle.
            return global::Android.Graphics.Bitmap.CreateBitmap(side, side, global::Android.Graphics.Bitmap.Config.Argb8888);
        }
    }
}
