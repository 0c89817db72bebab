// Stands in for ZXing.Net.Mobile: ZXing.Mobile.MobileBarcodeScanningOptions, the formats a scanner recognizes.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}
