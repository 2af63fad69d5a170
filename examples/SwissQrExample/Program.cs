extern alias swissqr;

using System;
using System.IO;
using QRCoder;
using swissqr::CRUFL_SwissQr;
using swissqr::CRUFL_SwissQr.Interfaces;
using BitmapByteQRCode = swissqr::QRCoder.BitmapByteQRCode;

namespace SwissQrExample
{
    /// <summary>
    /// Stands in for the COM host, a report designer that is not on these machines: it creates
    /// SwissQR through its COM interface, calls the function named by the first argument with the
    /// arguments that follow and prints the string returned.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            ISwissQR ufl = new SwissQR();
            try
            {
                switch (args.Length > 0 ? args[0] : "")
                {
                    case "GenerateSwissQR":
                        Console.WriteLine(ufl.GenerateSwissQR(args[1]));
                        break;
                    case "GetIbanType":
                        Console.WriteLine(ufl.GetIbanType(args[1]));
                        break;
                    case "GetReference":
                        Console.WriteLine(ufl.GetReference(args[1], args[2]));
                        break;
                    case "BitmapByteQRCode":
                        var code = new BitmapByteQRCode(new QRCodeGenerator().CreateQrCode(args[1], QRCodeGenerator.ECCLevel.M));
                        File.WriteAllBytes(args[2], args.Length > 4 ? code.GetGraphic(10, args[3], args[4]) : code.GetGraphic(10));
                        Console.WriteLine(Path.GetFullPath(args[2]));
                        break;
                    default:
                        Console.Error.WriteLine("usage: GenerateSwissQR <content> | GetIbanType <iban> | GetReference <type> <number>"
                            + " | BitmapByteQRCode <text> <file> [<dark hex> <light hex>]");
                        return 2;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            return 0;
        }
    }
}
