using CalvoDor2.Core.Services;
using Microsoft.Win32;
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace CalvoDor2.Core.Helpers
{
    /// <summary>
    /// Paths, versions and checks about the machine the add-in runs on. Install paths are beside
    /// the add-in's assemblies; user data lives in the roaming app-data folder; working files go
    /// to a fresh name under the temp folder on every call.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// The folder the assembly was installed in (its code base): the host may run a shadow
        /// copy from elsewhere, without the files shipped beside it.
        /// </summary>
        public static string GetInstallFolder()
        {
            return Path.GetDirectoryName(new Uri(typeof(Utility).Assembly.CodeBase).LocalPath);
        }

        /// <summary>
        /// The add-in's folder in the user's app data (the one the logs are kept in too).
        /// </summary>
        public static string GetAppDataFolder()
        {
            return CreatedFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Fendelix CalvoDor"));
        }

        public static string GetBaseLocaleAppDataPath()
        {
            return CreatedFolder(Path.Combine(GetAppDataFolder(), "locales"));
        }

        public static string GetLocaleAppDataPath(string culture)
        {
            return Path.Combine(GetBaseLocaleAppDataPath(), culture + ".json");
        }

        /// <summary>
        /// The English strings shipped with the add-in.
        /// </summary>
        public static string GetLocaleInstallationPath()
        {
            return Path.Combine(GetInstallFolder(), "locales", "en.json");
        }

        /// <summary>
        /// WebView2's user data folder.
        /// </summary>
        public static string GetEnvironmentPathForWebView()
        {
            return CreatedFolder(Path.Combine(GetAppDataFolder(), "WebView2"));
        }

        public static string GetExportAnnotationsDataPath(string fileName)
        {
            return Path.Combine(CreatedFolder(Path.Combine(GetAppDataFolder(), "Annotations")), fileName);
        }

        public static string GetExamplePptPath()
        {
            return Path.Combine(GetInstallFolder(), "Resources", "Example.pptx");
        }

        public static string GetPresentationToolImagePath()
        {
            return Path.Combine(GetInstallFolder(), "Resources", "presentation-tool.png");
        }

        public static string GetExportPdfPath()
        {
            return GetTempFilePath(".pdf");
        }

        public static string GetInsertSlideImagePath()
        {
            return GetTempFilePath(".png");
        }

        public static string GetWhiteboardImagePath()
        {
            return GetTempFilePath(".png");
        }

        public static string GetTemplatePresentationPath()
        {
            return GetTempFilePath(".pptx");
        }

        /// <summary>
        /// A new empty folder, so only the files written into it are found there later.
        /// </summary>
        public static string GetTemplateSlidesFolder()
        {
            return CreatedFolder(GetTempFilePath(""));
        }

        /// <summary>
        /// Copies WebView2Loader.dll for this process's architecture from the runtimes folder
        /// beside the add-in, when it is not already in the install folder (or always when
        /// overwrite is set).
        /// </summary>
        public static void CopyWebview2LoaderDllToInstallationFolderIfNotExist(bool overwrite)
        {
            var target = Path.Combine(GetInstallFolder(), "WebView2Loader.dll");
            var source = Path.Combine(GetInstallFolder(), "runtimes", Environment.Is64BitProcess ? "win-x64" : "win-x86", "native", "WebView2Loader.dll");
            if (File.Exists(source) && (overwrite || !File.Exists(target)))
            {
                File.Copy(source, target, true);
            }
        }

        public static string GetCalvoDorVersion()
        {
            return typeof(Utility).Assembly.GetName().Version.ToString();
        }

        public static string GetDotNetVersion()
        {
            return RuntimeInformation.FrameworkDescription;
        }

        public static string GetWindowVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// The version of the PowerPoint registered on this machine, e.g. "16"; empty when none is.
        /// </summary>
        public static string GetOfficeVersion()
        {
            try
            {
                using (var key = Registry.ClassesRoot.OpenSubKey(@"PowerPoint.Application\CurVer"))
                {
                    var curVer = key?.GetValue(null) as string;
                    return curVer == null ? string.Empty : curVer.Substring(curVer.LastIndexOf('.') + 1);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A new id; the caller keeps it in the settings so it stays the same for this device.
        /// </summary>
        public static string GetUserDeviceId()
        {
            return Guid.NewGuid().ToString();
        }

        public static string GenerateSlideUploadId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Lower-case hex of the SHA-256 of the text's UTF-8 bytes.
        /// </summary>
        public static string ComputeSha256Hash(string rawData)
        {
            using (var sha256 = SHA256.Create())
            {
                var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawData));
                var builder = new StringBuilder();
                foreach (var b in bytes)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// True when the web app's server answers a connection within two seconds.
        /// </summary>
        public static bool IsInternetConnectionAvailable()
        {
            try
            {
                var uri = new Uri(new ConfigService().GetUrlConfig().WebView);
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(2000) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string GetTempFilePath(string extension)
        {
            return Path.Combine(CreatedFolder(Path.Combine(Path.GetTempPath(), "CalvoDor2")), Guid.NewGuid().ToString("N") + extension);
        }

        private static string CreatedFolder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
