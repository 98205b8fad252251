/*
 * Declares an asynchronous template upload through a web-view service and a template download from
 * a URL.
 */
using CalvoDor2.Controls.Services.Interfaces;
using System.Threading.Tasks;

namespace Calvodor2.PowerPoint.Services.Interfaces
{
    interface ILibraryTemplateService
    {
        Task UploadTemplate(IShowWebViewService webviewService);
        Task DownloadTemplate(string url);
    }
}
