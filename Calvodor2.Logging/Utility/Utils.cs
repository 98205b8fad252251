/*
 * Builds the folder paths for log files under the roaming application-data folder and reads the
 * executing assembly's version.
 */
using System;
using System.IO;
using System.Reflection;

namespace Calvodor2.Logging.Utility
{
    public class Utils
    {
        public static string GetLogFolder()
        {
            var specialFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            specialFolder = Path.Combine(new[] { specialFolder + @"\Fendelix CalvoDor"});

            if (!Directory.Exists(specialFolder))
            {
                Directory.CreateDirectory(specialFolder);
            }

            // The application folder is created, but this Logs subfolder is returned without being
            // created.
            return specialFolder+ @"\Logs";
        }

        public static string GetUsageLogFolder()
        {
            var specialFolder = GetLogFolder();
            return Path.Combine(specialFolder, "UsageLogs");
        }

        public static string MyVersion()
        {
            string fileVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            fileVersion = fileVersion.Substring(0, fileVersion.LastIndexOf('.'));
            return fileVersion;
        }
    }
}
