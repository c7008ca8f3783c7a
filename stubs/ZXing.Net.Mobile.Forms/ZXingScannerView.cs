// Stand-in for ZXing.Net.Mobile.Forms's ZXingScannerView as this app uses it: the camera is a
// picture the host hands to Scan; ZXing.Net decodes it, and a code found while scanning and
// analysing is raised through OnScanResult.
using System.Drawing;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : Xamarin.Forms.View
    {
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; } = true;
        public bool IsTorchOn { get; set; }

        /// <summary>The camera sees this picture (called by the host stand-in).</summary>
        public void Scan(string imageFile)
        {
            if (!IsScanning || !IsAnalyzing)
                return;
            Result result;
            using (var bitmap = new Bitmap(imageFile))
                result = new BarcodeReader().Decode(bitmap);
            if (result != null)
                OnScanResult?.Invoke(result);
        }
    }
}
