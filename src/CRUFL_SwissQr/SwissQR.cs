/*
 * Builds Swiss QR-bill pieces for a COM caller: it renders payload text as a QR code with a cross
 * image in the middle and writes it to a temporary PNG, sorts an IBAN by its institution id, and
 * checks or builds payment references. GetReference sends each reference to the QRR or SCOR
 * handler by type. Both handlers rely on the shared digit and letter-or-digit tests; QRR uses a
 * table-driven mod-10 checksum and SCOR uses the mod-97 check of RF references. The class keeps no
 * state, so calls may come in any order. Failures surface as exceptions, which GetReference
 * rewraps with its own prefix.
 */
using System;
using System.Text;
using System.IO;
using QRCoder;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using CRUFL_SwissQr.Interfaces;

namespace CRUFL_SwissQr
{
    /// <summary>
    /// Exposed to COM without a generated class interface, so COM clients reach these members only
    /// through ISwissQR; the fixed GUID keeps the class id the same across builds.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("D001ECA5-3319-4A05-8F46-BDD08869E804")]
    public class SwissQR : ISwissQR
    {
        /// <summary>
        /// Content is encoded as given, and the method returns the full path of a new PNG file that
        /// it never deletes, so removing it is left to the caller.
        /// </summary>
        public string GenerateSwissQR(string Content)
        {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // Uses error correction level M and forces UTF-8 without a byte order mark, with the
            // default ECI mode; -1 lets the library pick the smallest version that fits.
            QRCode qrCode = new QRCode(qrGenerator.CreateQrCode(Content, QRCodeGenerator.ECCLevel.M, true, false, QRCodeGenerator.EciMode.Default, -1));
            
            // A shared subfolder of the temp path, created on first use and reused by later calls.
            string pngStoreFolder = Path.Combine(Path.GetTempPath(),"ATQRTmp");
            if (!Directory.Exists(pngStoreFolder))
            {
                Directory.CreateDirectory(pngStoreFolder);
            }
            // Both bitmaps are disposed once the bytes are written. The QR is drawn at 10 pixels
            // per module, black on white, with the cross image sized at 15 percent inside a
            // 6-pixel border and quiet zones included.
            using (Bitmap crossImage = Properties.Resources.ch_cross)
            using (Bitmap qrCodeImage = qrCode.GetGraphic(10
                , Color.Black
                , Color.White
                , crossImage
                , 15
                , 6
                , true
                )
            )
            {
                // The folder variable now holds the file path, and that path is what the method
                // returns; the random name makes a clash with an earlier file unlikely.
                pngStoreFolder = Path.Combine(pngStoreFolder, Path.GetRandomFileName() + ".png");
                // File.Delete does nothing when no such file exists, so a fresh name passes
                // straight through; an existing file of that name is removed before writing.
                File.Delete(pngStoreFolder);
                File.WriteAllBytes(pngStoreFolder, ImageToByte(qrCodeImage));
            }
            return pngStoreFolder;
        }

        /// <summary>
        /// Encodes the image as PNG in memory, and the bytes are copied out before the stream is
        /// disposed.
        /// </summary>
        private byte[] ImageToByte(Image img)
        {
            using (var stream = new MemoryStream())
            {
                img.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
        /// <summary>
        /// Removes spaces, then reads the 5 characters after the country code and check digits as
        /// the institution id. Example: "CH44 3199 9123 0008 8901 2" gives "31999", which lies
        /// inside 30000–31999, so the result is "QRR". Any other readable id gives "SCOR", and
        /// input with fewer than 9 characters besides spaces throws.
        /// </summary>
        public string GetIbanType(string iban)
        {
            string ret = "";
            // Spaces are removed before slicing, so grouped and ungrouped IBANs give the same id.
            // A five-character id that doesn't parse as an int returns the fixed message string
            // instead of a type, and a null iban throws.
            if (!int.TryParse(iban.Replace(" ", "").Substring(4, 5), out int iid)) ret = "IID not redable";
            else if (iid >= 30000 && iid <= 31999) ret = "QRR";
            else ret = "SCOR";
            return ret;
        }

        /// <summary>
        /// The type must be exactly "QRR", "SCOR" or "NON" (case-sensitive), and spaces in the
        /// number are removed first. Every exception, including those from the handlers, is
        /// rethrown with "GetReference failed: " in front and the original kept as the inner
        /// exception.
        /// </summary>
        public string GetReference(string referenceType, string referenceNumber)
        {
            try
            {
                // Handle empty reference
                if (string.IsNullOrEmpty(referenceNumber))
                {
                    // An empty number is allowed only for NON; for QRR, SCOR or an unknown type it
                    // throws here, before the type is checked below.
                    if (referenceType == "NON")
                        return "";
                    throw new Exception("Reference number cannot be empty for " + referenceType);
                }

                // Normalize reference number (remove spaces)
                referenceNumber = referenceNumber.Replace(" ", "");

                if (referenceType == "QRR")
                {
                    return HandleQRRReference(referenceNumber);
                }
                else if (referenceType == "SCOR")
                {
                    return HandleSCORReference(referenceNumber);
                }
                else if (referenceType == "NON")
                {
                    return "";
                }
                else
                {
                    throw new Exception("Invalid reference type: " + referenceType + ". Must be QRR, SCOR, or NON");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GetReference failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the number unchanged when it is already a valid 27-digit QRR. Otherwise it tries
        /// left zero-padding, and throws for RF input or anything still invalid.
        /// </summary>
        private string HandleQRRReference(string referenceNumber)
        {
            // Validate QRR format: 27 digits with valid checksum
            if (IsValidQRRReference(referenceNumber))
            {
                return referenceNumber;
            }

            // Attempt to detect and handle SCOR format
            if (referenceNumber.StartsWith("RF", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Cannot use SCOR format (RF...) with QRR reference type. SCOR reference detected: " + referenceNumber);
            }

            // Try to pad with zeros if it's a shorter numeric reference
            if (IsNumeric(referenceNumber) && referenceNumber.Length < 27)
            {
                // Leading zeros leave the running check at 0 in ValidateQRRChecksum, so padding
                // helps only when the short number's own digits already pass. For example, "0"
                // pads to 27 zeros, which is valid.
                string paddedReference = referenceNumber.PadLeft(27, '0');
                if (IsValidQRRReference(paddedReference))
                {
                    return paddedReference;
                }
            }

            throw new Exception("Invalid QRR reference format. Must be 27 digits with valid checksum. Received: " + referenceNumber);
        }

        /// <summary>
        /// RF input is validated and uppercased, all-digit input goes through ConvertQRRToSCOR, and
        /// other letter-and-digit input becomes the body of a new RF reference; anything else
        /// throws. Digits are tested first, so all-digit input always loses its leading zeros.
        /// </summary>
        private string HandleSCORReference(string referenceNumber)
        {
            // Check if already in SCOR format (RFxx...)
            if (referenceNumber.StartsWith("RF", StringComparison.OrdinalIgnoreCase))
            {
                // Validate SCOR format
                if (ValidateSCOR(referenceNumber))
                {
                    return referenceNumber.ToUpper();
                }
                else
                {
                    throw new Exception("Invalid SCOR reference. Check digit validation failed: " + referenceNumber);
                }
            }

            // If it's a QRR reference, convert to SCOR
            if (IsNumeric(referenceNumber))
            {
                return ConvertQRRToSCOR(referenceNumber);
            }

            // If it's alphanumeric, treat as creditor ref and convert to SCOR
            if (IsAlphanumeric(referenceNumber))
            {
                // IsAlphanumeric also accepts letters outside ASCII; those pass this point but
                // make CalculateRFCheckDigit throw.
                referenceNumber = referenceNumber.ToUpper();
                
                // Ensure reference is not too long (max 21 chars for SCOR body)
                if (referenceNumber.Length > 21)
                {
                    throw new Exception("Reference too long for SCOR format. Max 21 characters (excluding RF and check digits). Received: " + referenceNumber);
                }

                // Calculate SCOR check digits
                string checkDigits = CalculateRFCheckDigit(referenceNumber);
                return "RF" + checkDigits + referenceNumber;
            }

            throw new Exception("Invalid reference format for SCOR. Must be numeric or alphanumeric. Received: " + referenceNumber);
        }

        /// <summary>
        /// Returns false for null, empty, wrong length or any non-digit, so the checksum loop only
        /// ever sees 27 digits.
        /// </summary>
        private bool IsValidQRRReference(string reference)
        {
            if (string.IsNullOrEmpty(reference) || reference.Length != 27)
                return false;

            // Check if all characters are digits
            if (!IsNumeric(reference))
                return false;

            // Validate checksum using modulo 10
            return ValidateQRRChecksum(reference);
        }

        private bool ValidateQRRChecksum(string reference)
        {
            // QRR Checksum algorithm using modulo 10
            int[] table = { 0, 9, 4, 6, 8, 2, 7, 1, 3, 5 };
            int check = 0;

            for (int i = 0; i < reference.Length; i++)
            {
                int digit = int.Parse(reference[i].ToString());
                // Each digit is added to the carry and looked up in the table, and the last digit
                // is the check digit itself. The reference is valid when the carry ends at 0 after
                // all 27 digits.
                check = table[(check + digit) % 10];
            }

            return check == 0;
        }

        private bool ValidateSCOR(string scor)
        {
            // Needs at least "RF", two check digits and one body character.
            if (string.IsNullOrEmpty(scor) || scor.Length < 5)
                return false;

            // Check RF prefix
            if (!scor.StartsWith("RF", StringComparison.OrdinalIgnoreCase))
                return false;

            // Uppercasing here makes lowercase body letters map to the same numbers as uppercase
            // ones.
            scor = scor.ToUpper();

            // Extract parts
            string checkDigits = scor.Substring(2, 2);
            string body = scor.Substring(4);

            // Validate check digits are numeric
            if (!IsNumeric(checkDigits))
                return false;

            // Rearrange: body + "RF" + check digits
            string calculationString = body + "RF" + checkDigits;

            // Convert letters to numbers (A=10, B=11, ..., Z=35)
            StringBuilder numericString = new StringBuilder();
            // Digits are copied, ASCII letters become two-digit numbers, and any other character
            // makes the reference invalid. Example: "RF18539007547034" becomes
            // "539007547034271518".
            foreach (char c in calculationString)
            {
                if (char.IsDigit(c))
                {
                    numericString.Append(c);
                }
                else if (char.IsLetter(c) && c < 128)
                {
                    // A=10, B=11, ..., Z=35
                    numericString.Append((char.ToUpper(c) - 'A' + 10).ToString("00"));
                }
                else
                {
                    return false;
                }
            }

            // Calculate mod 97
            int remainder = 0;
            foreach (char c in numericString.ToString())
            {
                // Folding in one digit at a time keeps the remainder below 97, so a digit string
                // of any length cannot overflow an int. "539007547034271518" leaves 1, so that
                // reference is valid.
                remainder = (remainder * 10 + (c - '0')) % 97;
            }

            // Valid if remainder equals 1
            return remainder == 1;
        }

        /// <summary>
        /// Called only from the numeric branch of HandleSCORReference. A 27-digit QRR needs at
        /// least six leading zeros to fit into 21 characters. Example: "000…0123" strips to "123"
        /// and returns "RF78123".
        /// </summary>
        private string ConvertQRRToSCOR(string qrrReference)
        {
            if (string.IsNullOrEmpty(qrrReference))
                return "";

            // Remove leading zeros
            string reference = qrrReference.TrimStart('0');
            // An all-zero reference keeps a single "0", so the body is never empty.
            if (string.IsNullOrEmpty(reference))
                reference = "0";

            // Normalize to uppercase
            reference = reference.ToUpper();

            // Ensure reference is not too long (max 21 chars for SCOR body)
            if (reference.Length > 21)
                throw new Exception("Reference too long for SCOR format after removing leading zeros: " + reference);

            // Calculate SCOR check digits
            string checkDigits = CalculateRFCheckDigit(reference);
            return "RF" + checkDigits + reference;
        }

        /// <summary>
        /// Appends "RF00" as placeholder check digits, converts the text as in ValidateSCOR, and
        /// returns 98 minus the mod-97 remainder; this makes ValidateSCOR later get remainder 1.
        /// Example: "539007547034" gives remainder 80, so the result is "18".
        /// </summary>
        private string CalculateRFCheckDigit(string reference)
        {
            // For RF check digit: reference + "RF00"
            string dataForCheck = reference + "RF00";

            // Convert letters to numbers
            StringBuilder numericString = new StringBuilder();
            foreach (char c in dataForCheck)
            {
                if (char.IsDigit(c))
                {
                    numericString.Append(c);
                }
                else if (char.IsLetter(c) && c < 128)
                {
                    numericString.Append((char.ToUpper(c) - 'A' + 10).ToString("00"));
                }
                else
                {
                    throw new Exception("Invalid character in reference: " + c);
                }
            }

            // Calculate mod 97
            int remainder = 0;
            foreach (char c in numericString.ToString())
            {
                remainder = (remainder * 10 + (c - '0')) % 97;
            }

            // Calculate check digit: 98 - remainder
            int check = 98 - remainder;
            // The remainder is 0 to 96, so the check is 2 to 98 and "D2" always gives exactly two
            // digits.
            return check.ToString("D2");
        }

        /// <summary>
        /// Null or empty is not numeric, and char.IsDigit decides each character.
        /// </summary>
        private bool IsNumeric(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            foreach (char c in value)
            {
                if (!char.IsDigit(c))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// char.IsLetterOrDigit accepts more than the ASCII letters and digits that the RF
        /// conversion can handle.
        /// </summary>
        private bool IsAlphanumeric(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            foreach (char c in value)
            {
                if (!char.IsLetterOrDigit(c))
                    return false;
            }
            return true;
        }
    }
}
