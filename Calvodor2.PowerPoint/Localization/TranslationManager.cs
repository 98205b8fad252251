using System.Globalization;

namespace Calvodor2.Localization
{
    /// <summary>
    /// The language the add-in's texts are shown in: the UI culture of the current thread.
    /// </summary>
    public class TranslationManager
    {
        public static TranslationManager Instance { get; } = new TranslationManager();

        public CultureInfo CurrentLanguage => CultureInfo.CurrentUICulture;
    }
}
