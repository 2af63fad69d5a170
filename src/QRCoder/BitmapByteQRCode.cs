using System;
using System.Collections.Generic;
using System.Linq;

namespace QRCoder
{
    /// <summary>
    /// Builds an uncompressed 24-bit BMP file as a byte array, without System.Drawing.
    /// </summary>
    public class BitmapByteQRCode : AbstractQRCode, IDisposable
    {
        public BitmapByteQRCode()
        {
        }
        public BitmapByteQRCode(QRCodeData data) : base(data)
        {
        }

        /// <summary>
        /// Gets the 24bit RGB raw bitmap with a fix foreground and background color (black/white)
        /// </summary>
        /// <param name="pixelsPerModule">Pixel per module represent the number of pixels in x and y directions for a dark pixel representing a part of the QR code data.</param>
        /// <returns>Returns the the 24bit RGB raw bitmap as a byte array where each pixel is represented by 3 bytes in the order blue, green, red.</returns>
        public byte[] GetGraphic(int pixelsPerModule)
        {
            // Black on white.
            return GetGraphic(pixelsPerModule, new byte[]{ 0x00, 0x00, 0x00 }, new byte[]{ 0xFF, 0xFF, 0xFF });
        }

        /// <summary>
        /// Gets the 24bit RGB raw bitmap with a fix foreground and background color
        /// </summary>
        /// <param name="pixelsPerModule">Pixel per module represent the number of pixels in x and y directions for a dark pixel representing a part of the QR code data.</param>
        /// <param name="darkColorHtmlHex">Color of the dark pixels as hexadecimal string (e.g. "#FFC200")</param>
        /// <param name="lightColorHtmlHex">Color of the light pixels as hexadecimal string (e.g. "#FFFFFF")</param>
        /// <returns>Returns the the 24bit RGB raw bitmap as a byte array where each pixel is represented by 3 bytes in the order blue, green, red.</returns>
        public byte[] GetGraphic(int pixelsPerModule, string darkColorHtmlHex, string lightColorHtmlHex)
        {
            return GetGraphic(pixelsPerModule, HexColorToByteArray(darkColorHtmlHex), HexColorToByteArray(lightColorHtmlHex));
        }

        /// <summary>
        /// Gets the 24bit RGB raw bitmap with a fix foreground and background color
        /// </summary>
        /// <param name="pixelsPerModule">Pixel per module represent the number of pixels in x and y directions for a dark pixel representing a part of the QR code data.</param>
        /// <param name="darkColorRgb">Color of the dark pixels as byte array in the order red, green, blue (e.g. new byte[]{ 0xFF, 0x00, 0x00 }) </param>
        /// <param name="lightColorRgb">Color of the light pixels as byte array in the order red, green, blue (e.g. new byte[]{ 0xFF, 0xFF, 0xFF })</param>
        /// <returns>Returns the the 24bit RGB raw bitmap as a byte array where each pixel is represented by 3 bytes in the order blue, green, red.</returns>
        public byte[] GetGraphic(int pixelsPerModule, byte[] darkColorRgb, byte[] lightColorRgb)
        {
            // The image is square, imageSize pixels per side. Example: 25 modules at 10 pixels per
            // module give 250.
            var moduleCount = QrCodeData.ModuleMatrix.Count;
            var imageSize = moduleCount * pixelsPerModule;

            // Colors arrive as RGB but each pixel is written blue, green, red, hence the reversal.
            var darkColorRgbReverse = darkColorRgb.Reverse();
            var lightColorRgbReverse = lightColorRgb.Reverse();

            var bitmapBytes = new List<byte>();
            bitmapBytes.AddRange(new byte[] { 0x42, 0x4D, 0x4C, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x1A, 0x00, 0x00, 0x00, 0x0C, 0x00, 0x00, 0x00 });
            bitmapBytes.AddRange(IntTo2Byte(imageSize));
            bitmapBytes.AddRange(IntTo2Byte(imageSize));
            bitmapBytes.AddRange(new byte[] { 0x01, 0x00, 0x18, 0x00 });

            // Rows are written bottom-up, one module row at a time, and each is repeated
            // pixelsPerModule times.
            for (var y = imageSize - 1; y >= 0; y -= pixelsPerModule)
            {
                for (var pixelPerModuleCounter = 0; pixelPerModuleCounter < pixelsPerModule; pixelPerModuleCounter++)
                {
                    for (var x = 0; x < imageSize; x += pixelsPerModule)
                    {
                        // Maps a pixel coordinate to its module index. Example: with 10 pixels per
                        // module and imageSize 250, y = 249 gives row 24 and x = 0 gives column 0.
                        var isDarkPixel = QrCodeData.ModuleMatrix[((y + pixelsPerModule) / pixelsPerModule) - 1][((x + pixelsPerModule) / pixelsPerModule) - 1];

                        for (var pixelPerModuleCounter2 = 0; pixelPerModuleCounter2 < pixelsPerModule; pixelPerModuleCounter2++)
                        {
                            bitmapBytes.AddRange(isDarkPixel ? darkColorRgbReverse : lightColorRgbReverse);
                        }
                    }

                    // Each row must fill a multiple of 4 bytes. A row has 3 × imageSize bytes, and
                    // imageSize % 4 zero bytes is exactly the padding needed. Example: 250 pixels
                    // give 750 bytes plus 2, which is 752.
                    if (imageSize % 4 != 0)
                    {
                        for (var i = 0; i < imageSize % 4; i++)
                        {
                            bitmapBytes.Add(0);
                        }
                    }
                }
            }

            bitmapBytes.AddRange(new byte[] { 0x00, 0x00 });

            return bitmapBytes.ToArray();
        }

        private byte[] HexColorToByteArray(string colorString)
        {
            if (colorString.StartsWith("#"))
                colorString = colorString.Substring(1);
            // Takes two hex characters per byte, so "#FFC200" gives {0xFF, 0xC2, 0x00}. An odd
            // trailing character is ignored, and non-hex text throws.
            byte[] byteColor = new byte[colorString.Length / 2];
            for (int i = 0; i < byteColor.Length; i++)
            {
                byteColor[i] = byte.Parse(colorString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            }

            return byteColor;
        }

        private byte[] IntTo2Byte(int inp)
        {
            return new byte[] { (byte)(inp & 0xff), (byte)((inp >> 8) & 0xff) };
        }
    }
}
