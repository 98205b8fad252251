/*
 * Uploads an exported PDF through one FileAppClient, which is built from the settings service in
 * the constructor, and returns the URL that the upload yields.
 */
using CalvoDor2.Core.BL;
using CalvoDor2.Core.Services.Interfaces;
using System.Threading.Tasks;

namespace CalvoDor2.Core.Services
{
    public class CalvoDorService : ICalvoDorService
    {
        private readonly FileAppClient _fileAppClient;

        public CalvoDorService(IConfigService configService)
        {
            _fileAppClient = new FileAppClient(configService);
        }

        public Task<string> GetExportedPdfUrl(string pdfPath)
        {
            return _fileAppClient.Upload(pdfPath, "upload", isPdf: true);
        }
    }
}
