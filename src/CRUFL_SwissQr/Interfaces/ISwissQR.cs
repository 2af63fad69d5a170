using System.Runtime.InteropServices;

namespace CRUFL_SwissQr.Interfaces
{
    /// <summary>
    /// The functions that COM callers see of SwissQR.
    /// </summary>
    [ComVisible(true)]
    public interface ISwissQR
    {
        string GenerateSwissQR(string Content);

        string GetIbanType(string iban);

        string GetReference(string referenceType, string referenceNumber);
    }
}
