/*
 * Tests BitmapByteQRCode from the swissqr-aliased assembly. A helper builds QR data at
 * error-correction level M, and each test renders it to BMP bytes, loads them with System.Drawing
 * and inspects the pixels. One test decodes the image with ZXing; the other checks both colour
 * overloads.
 */
extern alias swissqr;

using System.Drawing;
using System.IO;
using QRCoder;
using Xunit;
using ZXing;
using BitmapByteQRCode = swissqr::QRCoder.BitmapByteQRCode;

namespace CRUFL_SwissQr.Tests
{
    public class BitmapByteQRCodeTests
    {
        private static QRCodeData Data(string text)
        {
            return new QRCodeGenerator().CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
        }

        [Fact]
        public void GetGraphic_GivesBmpThatDecodesToText()
        {
            QRCodeData data = Data("hello bitmap");
            byte[] bmp = new BitmapByteQRCode(data).GetGraphic(5);
            using (var image = new Bitmap(new MemoryStream(bmp)))
            {
                // Each module becomes a 5-pixel block, so a 33-module matrix gives a 165-pixel
                // side.
                Assert.Equal(data.ModuleMatrix.Count * 5, image.Width);
                Assert.Equal(image.Width, image.Height);
                Assert.Equal("hello bitmap", new BarcodeReader().Decode(image).Text);
            }
        }

        // Module (4, 4) is the dark corner of the top-left finder pattern; (0, 0) lies in the quiet zone.
        [Fact]
        public void GetGraphic_PutsHexAndRgbColoursInThePixels()
        {
            var code = new BitmapByteQRCode(Data("colours"));
            // The hex overload is given one colour with a leading '#' and one without, and must
            // give the same pixels as the RGB byte-array overload.
            foreach (byte[] bmp in new[] { code.GetGraphic(3, "#C01020", "30A0F0"),
                                           code.GetGraphic(3, new byte[] { 0xC0, 0x10, 0x20 }, new byte[] { 0x30, 0xA0, 0xF0 }) })
            {
                using (var image = new Bitmap(new MemoryStream(bmp)))
                {
                    // At scale 3, pixel (12, 12) lies in module (12/3, 12/3) = (4, 4), so it must
                    // be dark; pixel (0, 0) lies in module (0, 0), so it must be light.
                    Assert.Equal(Color.FromArgb(0xC0, 0x10, 0x20).ToArgb(), image.GetPixel(12, 12).ToArgb());
                    Assert.Equal(Color.FromArgb(0x30, 0xA0, 0xF0).ToArgb(), image.GetPixel(0, 0).ToArgb());
                }
            }
        }
    }
}
