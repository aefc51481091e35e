/*
 * Hosts a camera barcode scanner in a light gray layout, with a ZXing overlay above it, and passes
 * decoded barcodes as text to a scanner view model that it holds only weakly. Callers start
 * scanning with a result handler, may pause and resume analysis, and then stop. ProcessBarcode
 * passes a result to the model only while the model is still alive.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Pridavex.Core.ViewModels;
using Pridavex.Droid.CustomUI;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using System;
using ZXing;
using ZXing.Mobile;

namespace Pridavex.Droid.Views.QRScan
{
	public class ScannerView : RelativeLayoutX
	{
		/// <summary>
		/// Held weakly so this view does not keep the view model alive. Model yields null once the
		/// model is collected or when no reference was given, and calls through it are then
		/// skipped.
		/// </summary>
		readonly WeakReference weakModel;

		protected IScannerViewModel Model => weakModel?.IsAlive == true ? weakModel.Target as IScannerViewModel : null;

		public bool IsScanningInitialazed { get; private set; }

		#region ctors

		protected ScannerView(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public ScannerView(Context context, MvxAndroidBindingContext bindingContext = null) : base(context, bindingContext) { }

		public ScannerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ScannerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public ScannerView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

		public ScannerView(Context context, WeakReference model) : base(context, (MvxAndroidBindingContext)null)
		{
			weakModel = model;
			// Only this constructor builds the child views, so views made by the other
			// constructors have no scanner, and the scanning methods do nothing on them.
			InitViews(); 
		}

		#endregion

		#region Init controls

		CZXingSurfaceView scanner;

		void InitViews()
		{
			SetBackgroundColor(Color.LightGray);

			var controlsParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent)
			{
				Weight = 1f
			};

			scanner = new CZXingSurfaceView(Context, MobileBarcodeScanningOptions.Default);
			AddView(scanner, controlsParams);

			var overlay = new ZxingOverlayView(Context);
			overlay.TopText = string.Empty;
			overlay.BottomText = string.Empty;
			// Both children fill the parent and the overlay is added second, so it draws over the
			// camera surface.
			AddView(overlay, controlsParams);
		}

		#endregion

		#region QR Scanning

		/// <summary>
		/// Scanning using hardware camera
		/// </summary>
		/// <param name="scanResultHandler">Callback which will be called after barcode recognization</param>
		/// <param name="options">Mobile barcode scanning options</param>
		public void StartScanning(Action<ZXing.Result> scanResultHandler, MobileBarcodeScanningOptions options = null)
		{
			scanner?.StartScanning(scanResultHandler, options);
			IsScanningInitialazed = true;
		}

		public void StopScanning()
		{
			scanner?.StopScanning();
			IsScanningInitialazed = false;
		}

		public void PauseScanning() => scanner?.PauseAnalysis();

		public void ResumeScanning() => scanner?.ResumeAnalysis();

		#endregion

		#region Process result

		public void ProcessBarcode(Result barcodeResult)
		{
			// The model receives the result's ToString text, and a null result throws here.
			var barcode = barcodeResult.ToString();
			Model?.ProcessBarcode(barcode);
		}

		#endregion
	}
}
