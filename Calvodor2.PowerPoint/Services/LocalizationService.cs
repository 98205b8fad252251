/*
 * Keeps a per-culture translation JSON in the app-data folder in line with the server.
 * SyncLocalLangJsonWithServer builds the file's address from the configured WebView URL, downloads
 * it, writes it locally and reloads translations. With no connection, an empty body or any
 * exception, it copies the installed English file into the app-data location instead and returns
 * false. GetLocalizationBasePath wraps that sync and returns the base locale folder together with
 * the success flag.
 */
using Calvodor2.PowerPoint.Services.Interfaces;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Calvodor2.PowerPoint.Services
{
    internal class LocalizationService:ILocalizationService
    {
        /// <summary>
        /// A single client, created in the constructor, is reused for every download this instance
        /// makes.
        /// </summary>
        private HttpClient _client;
        public LocalizationService()
        {
            _client = new HttpClient();
        }

        /// <summary>
        /// The copy overwrites any existing English file; a failure is only logged, so callers
        /// carry on without an exception.
        /// </summary>
        private void CopyDefaultLangJsonToLocalFolder()
        {
            var enLocalePath = Utility.GetLocaleInstallationPath();
            var installEnLocale = Utility.GetLocaleAppDataPath("en");
            try
            {
                File.Copy(enLocalePath, installEnLocale, true);
            }
            catch(Exception ex)
            {
                LogService.LogError("Failed to copy default language", ex, "GetDefaultLangPath", PptMode.None, CpModule.Localization, null);
            }
        }

        /// <summary>
        /// culture is used only for the log line; the whole file is read as text, and file errors
        /// reach the caller.
        /// </summary>
        public string ReadJson(string filePath, string culture)
        {
            LogService.LogDebug("ReadJson: " + culture);
            return System.IO.File.ReadAllText(filePath);
        }

        /// <summary>
        /// Returns true only when a non-empty file was downloaded and written; otherwise the
        /// English file is copied in and false is returned.
        /// </summary>
        public async Task<bool> SyncLocalLangJsonWithServer(string culture)
        {
            LogService.LogDebug("SyncJson: " + culture);

            //only if has internet do the downloading
            if (Utility.IsInternetConnectionAvailable() )
            {

                string path = Utility.GetLocaleAppDataPath(culture);
                // The configuration lookup and the Uri parsing sit outside the try, so their
                // exceptions propagate to the caller.
                var webViewUrl = new Uri(SimpleIoc.Default.GetInstance<IConfigService>().GetUrlConfig().WebView);

                // The WebView value is joined directly to "locales/", so its path must end with a
                // slash for the segments to combine correctly.
                var url = $@"{webViewUrl}locales/{culture}/translation-dotnet.json";

                try
                {
                    //request the host to download the file
                    using (HttpResponseMessage response = await _client.GetAsync(url))
                    using (HttpContent content = response.Content)
                    {
                        
                        //to stop exception on caller if error
                        response.EnsureSuccessStatusCode();

                        // ... Read the string.
                        string json = await content.ReadAsStringAsync();

                        //if empty content - fallback to en
                        if (string.IsNullOrEmpty(json))
                        {
                            LogService.LogDebug("Downloaded json is empty. Fallback to en locale");
                            CopyDefaultLangJsonToLocalFolder();
                            return false;
                        }

                        // The file is written before Reload so the reloaded translations pick up
                        // the new content.
                        System.IO.File.WriteAllText(path, json);
                        TranslationHelper.Reload();
                    }
                }
                catch(TaskCanceledException e)
                {
                    LogService.LogDebug(e.ToString());
                    CopyDefaultLangJsonToLocalFolder();
                    return false;
                }
                catch (Exception e)
                {
                    LogService.LogDebug(e.ToString());
                    LogService.LogDebug("Fallback to en locale");
                    CopyDefaultLangJsonToLocalFolder();
                    return false;
                }
            }
            else
            {
                CopyDefaultLangJsonToLocalFolder();
                return false;
               
            }
            // Reached only after a successful download, write and reload.
            return true;
        }

        public async Task<(string libPath, bool isSuccess)> GetLocalizationBasePath(string culture)
        {
            bool isSuccess = true;

            bool success;
            try
            {
                // The catch turns exceptions that escape the sync, such as configuration or Uri
                // errors, into a plain failure.
                success = await SyncLocalLangJsonWithServer(culture);
            }catch
            {
                success = false;
            }

            if (success == false)
            {
                // The English file is copied again even when the sync already did so; the
                // overwrite flag makes the repeat copy succeed.
                CopyDefaultLangJsonToLocalFolder();
                isSuccess = false;
            }

            // The base folder is returned in every case, so the caller can still load the English
            // fallback when isSuccess is false.
            return (Utility.GetBaseLocaleAppDataPath(), isSuccess);
        }
    }
}
