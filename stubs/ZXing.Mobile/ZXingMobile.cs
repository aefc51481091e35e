// Stand-in for ZXing.Net.Mobile's camera views: no camera; the device hands over the text of the QR code it sees.
using Android.Content;
using Android.Views;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public static MobileBarcodeScanningOptions Default => new();

        public List<BarcodeFormat> PossibleFormats { get; set; } = new();
        public int DelayBetweenContinuousScans { get; set; }
        public bool TryHarder { get; set; }
        public int InitialDelayBeforeAnalyzingFrames { get; set; }
    }

    /// <summary>
    /// While scanning and not paused, a code the camera sees is handed to the scan callback.
    /// </summary>
    public class ZXingSurfaceView : SurfaceView
    {
        private static readonly List<ZXingSurfaceView> Scanners = new();
        private Action<Result> scanCallback;
        private bool analysisPaused;

        public ZXingSurfaceView(Context context, MobileBarcodeScanningOptions options) : base(context)
        {
        }

        public void StartScanning(Action<Result> scanResultCallback, MobileBarcodeScanningOptions options = null)
        {
            scanCallback = scanResultCallback;
            analysisPaused = false;
            lock (Scanners)
                Scanners.Add(this);
        }

        public void StopScanning()
        {
            scanCallback = null;
            lock (Scanners)
                Scanners.Remove(this);
        }

        public void PauseAnalysis() => analysisPaused = true;

        public void ResumeAnalysis() => analysisPaused = false;

        /// <summary>
        /// The camera sees a QR code holding the text; returns false when no scanner analyses frames.
        /// </summary>
        public static bool SeeCode(string text)
        {
            List<ZXingSurfaceView> scanning;
            lock (Scanners)
                scanning = Scanners.Where(s => !s.analysisPaused && s.scanCallback != null).ToList();

            foreach (var scanner in scanning)
                scanner.scanCallback?.Invoke(new Result(text, null, null, BarcodeFormat.QR_CODE));

            return scanning.Count > 0;
        }
    }

    public class ZxingOverlayView : View
    {
        public ZxingOverlayView(Context context) : base(context)
        {
        }

        public string TopText { get; set; }
        public string BottomText { get; set; }
    }
}
