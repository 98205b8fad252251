using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CalvoDor2.Tests.UpdateApp
{
    public class UpdateAppTests
    {
        private static string Root() => Path.Combine(Path.GetTempPath(), "updateapp-" + Guid.NewGuid().ToString("N"));

        /// Installs UpdateApp in root/install, with root/appdata as its app-data folder; returns the Updater folder.
        private static string Install(string root, out string installedExe)
        {
            var install = Directory.CreateDirectory(Path.Combine(root, "install")).FullName;
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalvoDor2.UpdateApp.exe");
            installedExe = Path.Combine(install, Path.GetFileName(exe));
            File.Copy(exe, installedExe);
            return Directory.CreateDirectory(Path.Combine(root, "appdata", "Fendelix CalvoDor", "Updater", "Fendelix CalvoDor 2")).FullName;
        }

        private static int Run(string root, string installedExe, out string output)
        {
            var start = new ProcessStartInfo("mono", "\"" + installedExe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(root, "appdata");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        [Fact]
        public void CopiesTheUpdaterFolderOverItsOwnFolderExceptItself()
        {
            var root = Root();
            var updater = Install(root, out var installedExe);
            var install = Path.GetDirectoryName(installedExe);
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalvoDor2.UpdateApp.exe");
            File.WriteAllText(Path.Combine(install, "addin.dll"), "old");
            File.WriteAllText(Path.Combine(updater, "addin.dll"), "new");
            File.WriteAllText(Path.Combine(updater, "CalvoDor2.UpdateApp.exe"), "must not be copied");
            Directory.CreateDirectory(Path.Combine(updater, "Images", "Icons"));
            File.WriteAllText(Path.Combine(updater, "Images", "Icons", "icon.png"), "png");

            Assert.Equal(0, Run(root, installedExe, out var output));

            Assert.Contains("PPT Closed", output);
            Assert.Contains("Finished", output);
            Assert.Equal("new", File.ReadAllText(Path.Combine(install, "addin.dll")));
            Assert.Equal("png", File.ReadAllText(Path.Combine(install, "Images", "Icons", "icon.png")));
            Assert.Equal(File.ReadAllBytes(exe), File.ReadAllBytes(installedExe));
            Directory.Delete(root, true);
        }

        [Fact]
        public void AFolderThatCannotBeMadeFailsTheUpdate()
        {
            var root = Root();
            var updater = Install(root, out var installedExe);
            // A file stands where the update's Images folder must go, so nothing can be copied into it.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(installedExe), "Images"), "");
            Directory.CreateDirectory(Path.Combine(updater, "Images"));
            File.WriteAllText(Path.Combine(updater, "Images", "icon.png"), "png");

            Assert.NotEqual(0, Run(root, installedExe, out var output));

            Assert.DoesNotContain("Finished", output);
            Directory.Delete(root, true);
        }
    }
}
