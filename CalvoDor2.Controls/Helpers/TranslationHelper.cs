/*
 * Looks up the add-in's texts by key ("lang_common.btn_ok": group, then name) in the translation
 * file of the current UI language: the user's downloaded copy in app data when there is one,
 * otherwise the English file shipped beside the add-in. A key that is not found comes back as it
 * is, so a plain sentence passed as a key shows as itself.
 */
using CalvoDor2.Core.Helpers;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.IO;

namespace CalvoDor2.Controls.Helpers
{
    public static class TranslationHelper
    {
        private static readonly object _lock = new object();
        private static string _language;
        private static JObject _texts;

        public static string Translate(string key)
        {
            JToken token = GetTexts();
            foreach (var part in key.Split('.'))
            {
                token = (token as JObject)?[part];
                if (token == null)
                {
                    return key;
                }
            }

            return token.Type == JTokenType.String ? token.ToString() : key;
        }

        public static int TranslateToInt(string key)
        {
            return int.TryParse(Translate(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
        }

        /// <summary>
        /// Drops the texts read, so the next lookup reads the file again: a language file has
        /// just been downloaded.
        /// </summary>
        public static void Reload()
        {
            lock (_lock)
            {
                _texts = null;
            }
        }

        /// <summary>
        /// Reads the file again whenever the UI language has changed since the last read, or
        /// after Reload.
        /// </summary>
        private static JObject GetTexts()
        {
            var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            lock (_lock)
            {
                if (_texts == null || _language != language)
                {
                    var path = Utility.GetLocaleAppDataPath(language);
                    if (!File.Exists(path))
                    {
                        path = Utility.GetLocaleInstallationPath();
                    }

                    _texts = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                    _language = language;
                }

                return _texts;
            }
        }
    }
}
