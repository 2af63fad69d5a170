/*
 * Exercises SwissQR only through its ISwissQR interface, as a COM caller would. The tests check
 * that GenerateSwissQR writes a PNG under an ATQRTmp folder in the temp path that decodes back to
 * the content. They check that GetIbanType maps IBANs, spaced or not, to QRR, SCOR or a message.
 * They also check that GetReference pads, normalises or converts references and refuses bad input
 * with a wrapped exception.
 */
extern alias swissqr;

using System;
using System.Drawing;
using System.IO;
using swissqr::CRUFL_SwissQr;
using swissqr::CRUFL_SwissQr.Interfaces;
using Xunit;
using ZXing;

namespace CRUFL_SwissQr.Tests
{
    public class SwissQRTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test case, so every case gets its own
        /// SwissQR.
        /// </summary>
        private readonly ISwissQR ufl = new SwissQR();

        [Fact]
        public void GenerateSwissQR_WritesPngUnderAtqrTmpThatDecodesToContent()
        {
            // The content only has to survive the encode and decode round trip; the call returns
            // the path of the PNG it wrote.
            string content = "SPC\n0200\n1\nCH4431999123000889012";
            string path = ufl.GenerateSwissQR(content);
            try
            {
                Assert.Equal(Path.Combine(Path.GetTempPath(), "ATQRTmp"), Path.GetDirectoryName(path));
                Assert.EndsWith(".png", path);
                using (var image = new Bitmap(path))
                {
                    Assert.Equal(content, new BarcodeReader().Decode(image).Text);
                }
            }
            finally
            {
                // The finally block removes the PNG even when an assert fails, so runs leave no
                // files in the shared temp folder.
                File.Delete(path);
            }
        }

        /// <summary>
        /// The spaced IBAN must give the same result as its unspaced form, so spaces are accepted.
        /// </summary>
        [Theory]
        [InlineData("CH4431999123000889012", "QRR")]
        [InlineData("CH4430000123000889012", "QRR")]
        [InlineData("CH44 3199 9123 0008 8901 2", "QRR")]
        [InlineData("CH9300762011623852957", "SCOR")]
        [InlineData("CH44AB999123000889012", "IID not redable")]
        public void GetIbanType_ReadsInstitutionId(string iban, string expected)
        {
            Assert.Equal(expected, ufl.GetIbanType(iban));
        }

        /// <summary>
        /// QRR numbers lose their spaces and are left-padded with zeros to 27 digits, as 123457
        /// gains 21 zeros. SCOR text is upper-cased and gets an RF prefix with check digits, as
        /// invoice4711 becomes RF88INVOICE4711. NON gives an empty string whatever the number.
        /// </summary>
        [Theory]
        [InlineData("NON", "", "")]
        [InlineData("NON", "123", "")]
        [InlineData("QRR", "21 00000 00003 13947 14300 09017", "210000000003139471430009017")]
        [InlineData("QRR", "123457", "000000000000000000000123457")]
        [InlineData("SCOR", "rf18539007547034", "RF18539007547034")]
        [InlineData("SCOR", "000539007547034", "RF18539007547034")]
        [InlineData("SCOR", "invoice4711", "RF88INVOICE4711")]
        public void GetReference_ChecksPadsOrConverts(string type, string number, string expected)
        {
            Assert.Equal(expected, ufl.GetReference(type, number));
        }

        [Theory]
        [InlineData("QRR", "210000000003139471430009018", "Invalid QRR reference")]
        [InlineData("QRR", "RF18539007547034", "Cannot use SCOR format")]
        [InlineData("SCOR", "RF19539007547034", "Invalid SCOR reference")]
        [InlineData("SCOR", "ABCDEFGHIJKLMNOPQRSTUV", "Reference too long")]
        [InlineData("SCOR", "1234567890123456789012", "Reference too long")]
        [InlineData("SCOR", "AB-12", "Invalid reference format")]
        [InlineData("QRR", "", "Reference number cannot be empty")]
        [InlineData("XYZ", "123", "Invalid reference type")]
        public void GetReference_RefusesBadInput(string type, string number, string reason)
        {
            // Assert.Throws demands exactly Exception, not a subclass, and the message must start
            // with the shared prefix and the reason while wrapping the original error.
            var ex = Assert.Throws<Exception>(() => ufl.GetReference(type, number));
            Assert.StartsWith("GetReference failed: " + reason, ex.Message);
            Assert.NotNull(ex.InnerException);
        }
    }
}
