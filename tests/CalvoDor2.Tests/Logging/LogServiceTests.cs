/*
 * Checks where the logging service writes. Debug, info, warning and error messages, plus an
 * error's exception message, go to the main log. Messages flagged as usage go only to the usage
 * log. Switching to a user's folder removes the files in it that are older than seven days. Each
 * read flushes log4net and then collects every file in the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Calvodor2.Logging;
using Calvodor2.Logging.Utility;
using Xunit;

namespace CalvoDor2.Tests.Logging
{
    /// <summary>
    /// Tests in this collection never run in parallel with other tests.
    /// </summary>
    [CollectionDefinition("Logging", DisableParallelization = true)]
    public class LoggingCollection
    {
    }

    /// <summary>
    /// The log folders and the 100-a-second budget are global: these tests run alone, on the
    /// default folders, after the budget of earlier tests' logging has run out.
    /// </summary>
    [Collection("Logging")]
    public class LogServiceTests
    {
        public LogServiceTests()
        {
            // xUnit makes a new instance for each test, so every test starts on the default
            // folders.
            LogService.ReSetConfiguredLogsFolder();
            Thread.Sleep(1100);
        }

        private static string ReadLogs(string folder)
        {
            LogManagerFlush();
            return string.Join("\n", Directory.GetFiles(folder).Select(f =>
            {
                // ReadWrite sharing lets the files be read while the logger still holds them open.
                using (var stream = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }));
        }

        /// <summary>
        /// Waits up to one second for buffered log events to be written.
        /// </summary>
        private static void LogManagerFlush() => log4net.LogManager.Flush(1000);

        [Fact]
        public void LevelsGoToTheMainLogAndUsageToTheUsageLog()
        {
            var marker = Guid.NewGuid().ToString("N");
            LogService.LogDebug("debug " + marker);
            LogService.LogInfo("info " + marker);
            LogService.LogWarning("warning " + marker);
            LogService.LogError("error " + marker, new InvalidOperationException("boom " + marker), "test", Calvodor2.Logging.Model.PptMode.Edit, Calvodor2.Logging.Model.CpModule.Others);
            // The true flag sends this message to the usage log instead of the main one.
            LogService.LogInfo("usage " + marker, true);

            var main = ReadLogs(Path.Combine(Utils.GetLogFolder(), "default"));
            var usage = ReadLogs(Path.Combine(Utils.GetUsageLogFolder(), "default"));

            foreach (var text in new[] { "debug ", "info ", "warning ", "error ", "boom " })
                Assert.Contains(text + marker, main);
            Assert.DoesNotContain("usage " + marker, main);
            Assert.Contains("usage " + marker, usage);
            Assert.DoesNotContain("info " + marker, usage);
        }

        [Fact]
        public void ReconfiguringForAUserCleansFilesOlderThanSevenDays()
        {
            var email = "cleanup-" + Guid.NewGuid().ToString("N") + "@example.com";
            var folder = Path.Combine(Utils.GetLogFolder(), email);
            Directory.CreateDirectory(folder);
            var oldFile = Path.Combine(folder, "old.log");
            var recentFile = Path.Combine(folder, "recent.log");
            File.WriteAllText(oldFile, "old");
            File.WriteAllText(recentFile, "recent");
            // Both the creation time and the write time are set eight days back, so the file
            // counts as old whichever time the cleanup reads.
            File.SetCreationTime(oldFile, DateTime.Now.AddDays(-8));
            File.SetLastWriteTime(oldFile, DateTime.Now.AddDays(-8));
            try
            {
                LogService.ReConfigureLogsFolderWithUserEmail(email);
                var marker = Guid.NewGuid().ToString("N");
                LogService.LogInfo("user " + marker);

                Assert.False(File.Exists(oldFile));
                Assert.True(File.Exists(recentFile));
                Assert.Contains("user " + marker, ReadLogs(folder));
            }
            finally
            {
                // Runs even when an assertion fails, so that later tests log to the default
                // folders.
                LogService.ReSetConfiguredLogsFolder();
            }
        }
    }
}
