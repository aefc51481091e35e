/*
 * Binds a bool view-model value to a ScannerView so the value switches barcode scanning on or off.
 * When the value is true and scanning is already initialized, the scanner is resumed. Otherwise
 * the scanner starts with QR-only settings and a callback that passes each non-empty result to
 * ProcessBarcode. When the value is false, scanning stops. The binding is two-way by default.
 */
using System;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;
using Pridavex.Droid.Views.QRScan;
using System.Collections.Generic;
using ZXing.Mobile;
using ZXing;

namespace Pridavex.Droid.CustomUI.Bindings {

	public class ScannerViewTargetBinding : MvxAndroidTargetBinding<ScannerView, bool> {

		private const int DelayBetweenContinuousScansInMs = 2000; // 2 seconds
		private const int InitialDelayBeforeAnalyzingFramesInMs = 300;

		public ScannerViewTargetBinding(ScannerView target) : base(target) { }

		public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

		protected override void SetValueImpl(ScannerView scanner, bool scanning) {
			if (scanning) {
				if (scanner.IsScanningInitialazed) {
					scanner.ResumeScanning();
                } else {
					// With these settings, continuous scans are at least 2000 ms apart, and the
					// first 300 ms of frames are not analyzed.
					MobileBarcodeScanningOptions defaultScannerSettings = new MobileBarcodeScanningOptions() {
						PossibleFormats = new List<BarcodeFormat>() { BarcodeFormat.QR_CODE },
						DelayBetweenContinuousScans = DelayBetweenContinuousScansInMs,
						TryHarder = true,
						InitialDelayBeforeAnalyzingFrames = InitialDelayBeforeAnalyzingFramesInMs
					};

					scanner.StartScanning(result => {
						// Null results and results with empty text are dropped, so ProcessBarcode
						// only receives decoded text.
						if (result is null || String.IsNullOrEmpty(result.Text)) {
							return;
						}
						scanner.ProcessBarcode(result);
                    }, defaultScannerSettings);
				}
			} else {
				scanner.StopScanning();
			}
		}
	}
}
