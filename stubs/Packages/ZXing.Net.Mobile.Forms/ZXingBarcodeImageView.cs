// Stand-in for ZXing.Net.Mobile.Forms' ZXingBarcodeImageView: an Image that encodes BarcodeValue
// with ZXing.Net (the served zxing) and shows the result as a bitmap.
using System.IO;
using System.Text;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeValueProperty = BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), "",
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());
        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE,
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());
        public static readonly BindableProperty BarcodeOptionsProperty = BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), null,
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());

        public string BarcodeValue { get => (string)GetValue(BarcodeValueProperty); set => SetValue(BarcodeValueProperty, value); }
        public BarcodeFormat BarcodeFormat { get => (BarcodeFormat)GetValue(BarcodeFormatProperty); set => SetValue(BarcodeFormatProperty, value); }
        public EncodingOptions BarcodeOptions { get => (EncodingOptions)GetValue(BarcodeOptionsProperty); set => SetValue(BarcodeOptionsProperty, value); }

        private void Regenerate()
        {
            if (string.IsNullOrEmpty(BarcodeValue))
            {
                Source = null;
                return;
            }
            var options = BarcodeOptions;
            if (options == null || options.Width <= 0 || options.Height <= 0)
                options = new EncodingOptions { Width = (int)System.Math.Max(WidthRequest, 100), Height = (int)System.Math.Max(HeightRequest, 100) };
            var pixels = new BarcodeWriterPixelData { Format = BarcodeFormat, Options = options }.Write(BarcodeValue);
            var bitmap = ToBitmap(pixels.Width, pixels.Height, pixels.Pixels);
            Source = ImageSource.FromStream(() => new MemoryStream(bitmap));
        }

        // A 32-bit top-down BMP of the BGRA pixels ZXing writes.
        private static byte[] ToBitmap(int width, int height, byte[] bgra)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream, Encoding.ASCII))
            {
                w.Write((byte)'B'); w.Write((byte)'M');
                w.Write(54 + bgra.Length); w.Write(0); w.Write(54);
                w.Write(40); w.Write(width); w.Write(-height); w.Write((short)1); w.Write((short)32);
                w.Write(0); w.Write(bgra.Length); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
                w.Write(bgra);
            }
            return stream.ToArray();
        }
    }
}
