using System.Threading.Tasks;

namespace Calvodor2.PowerPoint.Services.Interfaces
{
    /// <summary>
    /// Resolves the localization folder for a culture and reports whether preview features are
    /// enabled.
    /// </summary>
    interface ILocalizationService
    {
        Task<(string localizationFolderPath, bool isPreviewFeatureEnabled)> GetLocalizationBasePath(string culture);
    }
}
