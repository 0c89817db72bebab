// Stands in for ZXing.Net.Mobile.Forms: ZXingScannerView, whose camera is the host: Present(text) shows it a code, which it decodes with ZXing.Net.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// Unlike the ZXing.Net.Mobile view, which decodes live camera frames and raises an
    /// OnScanResult event, this view never scans on its own. A code is decoded only when Present is
    /// called, synchronously on the caller's thread, and then only ScanResultCommand runs; no event
    /// is raised.
    /// </summary>
    public class ZXingScannerView : View
    {
        private const int ImageSize = 300;

        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView), null);

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        /// <summary>
        /// IsTorchOn is only stored and nothing here reads it. In the library, setting it switches
        /// the camera's flash light on or off.
        /// </summary>
        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty ScanResultCommandProperty =
            BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);

        public MobileBarcodeScanningOptions Options
        {
            get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        /// <summary>
        /// The host holds a code in front of the camera: <paramref name="text"/> is printed as <paramref name="format"/>
        /// and the picture decoded for the formats in <see cref="Options"/>. While scanning and analyzing, a decoded code
        /// runs <see cref="ScanResultCommand"/>.
        /// Returns the result, or null when the scanner is off or does not recognize the code.
        /// </summary>
        public Result Present(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            if (!IsScanning || !IsAnalyzing)
            {
                return null;
            }

            var result = Decode(Print(text, format));
            if (result == null)
            {
                return null;
            }

            var command = ScanResultCommand;
            if (command != null && command.CanExecute(result))
            {
                command.Execute(result);
            }
            return result;
        }

        private static LuminanceSource Print(string text, BarcodeFormat format)
        {
            var hints = new Dictionary<EncodeHintType, object> { { EncodeHintType.CHARACTER_SET, "UTF-8" } };
            var matrix = new MultiFormatWriter().encode(text, format, ImageSize, ImageSize, hints);
            var pixels = new byte[matrix.Width * matrix.Height];
            for (var y = 0; y < matrix.Height; y++)
            {
                for (var x = 0; x < matrix.Width; x++)
                {
                    pixels[y * matrix.Width + x] = matrix[x, y] ? (byte)0 : (byte)255;
                }
            }
            return new RGBLuminanceSource(pixels, matrix.Width, matrix.Height, RGBLuminanceSource.BitmapFormat.Gray8);
        }

        private Result Decode(LuminanceSource picture)
        {
            var hints = new Dictionary<DecodeHintType, object>();
            var formats = Options?.PossibleFormats;
            if (formats != null && formats.Any())
            {
                hints[DecodeHintType.POSSIBLE_FORMATS] = formats;
            }
            return new MultiFormatReader().decode(new BinaryBitmap(new HybridBinarizer(picture)), hints);
        }
    }
}
