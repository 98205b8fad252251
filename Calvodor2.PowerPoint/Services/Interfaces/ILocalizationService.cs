using System.Threading.Tasks;

namespace Calvodor2.PowerPoint.Services.Interfaces
{
    /// <summary>
    /// Resolves the localization folder for a culture and reports whether that culture's file was
    /// refreshed.
    /// </summary>
    interface ILocalizationService
    {
        Task<(string libPath, bool isSuccess)> GetLocalizationBasePath(string culture);
    }
}
