using Android.Content;
using ZXing.Mobile;

namespace Pridavex.Droid.CustomUI
{
    /// <summary>
    /// The camera surface the scanner view shows and decodes from.
    /// </summary>
    public class CZXingSurfaceView : ZXingSurfaceView
    {
        public CZXingSurfaceView(Context context, MobileBarcodeScanningOptions options) : base(context, options) { }
    }
}
