using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Calvodor2.Logging;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;

namespace CalvoDor2.Updater
{
    /// <summary>
    /// Looks on the server for a newer add-in and downloads its files into the Updater folder, from
    /// where the update program copies them over the install folder once PowerPoint has closed.
    /// The server names the latest version and its files in updates/latest.json, for example
    /// {"LatestVersion": "2.1.0", "Files": ["Calvodor2.PowerPoint.dll"]}, and serves each file
    /// under updates/{version}/.
    /// </summary>
    public static class UpdateManager
    {
        /// <summary>
        /// Raised with the version once all its files are in the Updater folder.
        /// </summary>
        public static event EventHandler<string> OnDownloadCompleted;

        public static bool IsNewVersionFound { get; private set; }
        public static bool NewVersionDownloaded { get; private set; }
        public static UpdateVersion Version { get; private set; } = new UpdateVersion();

        public static string UpdaterFolder => Path.Combine(Utility.GetAppDataFolder(), "Updater", "Fendelix CalvoDor 2");

        /// <summary>
        /// The update program shipped beside the add-in; it copies the Updater folder over its own folder.
        /// </summary>
        internal static string UpdateAppPath { get; set; } = Path.Combine(Utility.GetInstallFolder(), "CalvoDor2.UpdateApp.exe");

        /// <summary>
        /// Does nothing when the server's version is not newer than the running one; a failure is
        /// logged, and a version whose files did not all arrive is not announced. Once they have,
        /// the update program is started: it waits for PowerPoint to close.
        /// </summary>
        public static async Task CheckForUpdate()
        {
            try
            {
                var baseUri = new Uri(SimpleIoc.Default.GetInstance<IConfigService>().GetUrlConfig().WebView.TrimEnd('/') + "/updates/");
                using (var client = new HttpClient())
                {
                    var latest = JsonConvert.DeserializeObject<UpdateVersion>(await client.GetStringAsync(new Uri(baseUri, "latest.json")));
                    if (!System.Version.TryParse(latest?.LatestVersion, out var latestVersion)
                        || !System.Version.TryParse(Utility.GetCalvoDorVersion(), out var currentVersion)
                        || latestVersion <= currentVersion)
                    {
                        return;
                    }

                    NewVersionDownloaded = false;
                    foreach (var file in latest.Files)
                    {
                        var bytes = await client.GetByteArrayAsync(new Uri(baseUri, Uri.EscapeDataString(latest.LatestVersion) + "/" + file));
                        var path = Path.Combine(UpdaterFolder, file);
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllBytes(path, bytes);
                    }

                    Version = latest;
                    IsNewVersionFound = true;
                    NewVersionDownloaded = true;
                    OnDownloadCompleted?.Invoke(null, latest.LatestVersion);
                    ProcessHelper.Start(UpdateAppPath);
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug("CheckForUpdate: " + ex);
            }
        }
    }

    public class UpdateVersion
    {
        public string LatestVersion { get; set; }
        public List<string> Files { get; set; } = new List<string>();
    }
}
