using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CalvoDor2.Tests.UpdateApp
{
    public class UpdateAppTests
    {
        [Fact]
        public void CopiesTheUpdaterFolderOverItsOwnFolderExceptItself()
        {
            var root = Path.Combine(Path.GetTempPath(), "updateapp-" + Guid.NewGuid().ToString("N"));
            var install = Directory.CreateDirectory(Path.Combine(root, "install")).FullName;
            var appData = Path.Combine(root, "appdata");
            var updater = Directory.CreateDirectory(Path.Combine(appData, "Fendelix CalvoDor", "Updater", "Fendelix CalvoDor 2")).FullName;
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalvoDor2.UpdateApp.exe");
            var installedExe = Path.Combine(install, Path.GetFileName(exe));
            File.Copy(exe, installedExe);
            File.WriteAllText(Path.Combine(install, "addin.dll"), "old");
            File.WriteAllText(Path.Combine(updater, "addin.dll"), "new");
            File.WriteAllText(Path.Combine(updater, "CalvoDor2.UpdateApp.exe"), "must not be copied");
            Directory.CreateDirectory(Path.Combine(updater, "Images", "Icons"));
            File.WriteAllText(Path.Combine(updater, "Images", "Icons", "icon.png"), "png");

            var start = new ProcessStartInfo("mono", "\"" + installedExe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = appData;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            string output;
            using (var process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
            }

            Assert.Contains("PPT Closed", output);
            Assert.Contains("Finished", output);
            Assert.Equal("new", File.ReadAllText(Path.Combine(install, "addin.dll")));
            Assert.Equal("png", File.ReadAllText(Path.Combine(install, "Images", "Icons", "icon.png")));
            Assert.Equal(File.ReadAllBytes(exe), File.ReadAllBytes(installedExe));
            Directory.Delete(root, true);
        }
    }
}
