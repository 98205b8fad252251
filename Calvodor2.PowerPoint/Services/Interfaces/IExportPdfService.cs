/*
 * Declares an asynchronous PDF export that takes export details and a web-view service.
 */
using System.Threading.Tasks;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;

namespace Calvodor2.PowerPoint.Services.Interfaces
{
    public interface IExportPdfService
    {
        Task ExportPdf(ExportPdf info, IShowWebViewService webviewService);
    }
}
