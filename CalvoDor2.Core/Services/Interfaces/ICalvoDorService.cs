using System.Threading.Tasks;

namespace CalvoDor2.Core.Services.Interfaces
{
    public interface ICalvoDorService
    {
        /// <summary>
        /// Uploads an exported PDF and returns the URL it can be fetched from, or null on failure.
        /// </summary>
        Task<string> GetExportedPdfUrl(string pdfPath);
    }
}
