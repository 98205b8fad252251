/*
 * Exercises UpdateManager's static update check against the HTTP server from ServerStubFixture.
 * Put uploads a manifest and files to that server. CheckForUpdate points the WebView URL at the
 * server and UpdateAppPath at a nonexistent temporary path, and hooks OnDownloadCompleted to
 * capture the announced version. It then runs the check and restores all three in finally.
 * UpdateManager's statics (Version, IsNewVersionFound, NewVersionDownloaded) persist between
 * checks, so the second test runs the first one to seed them.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CalvoDor2.Core.Services;
using CalvoDor2.Core.Services.Interfaces;
using CalvoDor2.Tests.Core;
using CalvoDor2.Updater;
using GalaSoft.MvvmLight.Ioc;
using Xunit;

namespace CalvoDor2.Tests.PowerPoint
{
    [Collection(PptFixture.Collection)]
    public class UpdateManagerTests : IClassFixture<ServerStubFixture>
    {
        private readonly ServerStubFixture _server;

        public UpdateManagerTests(ServerStubFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Uploads content to the given path on the server. EnsureSuccessStatusCode throws if the
        /// upload is refused, so a failed upload stops the test before any check runs.
        /// </summary>
        private async Task Put(string path, string content)
        {
            using (var client = new HttpClient())
            {
                (await client.PutAsync(_server.Url + path, new StringContent(content))).EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Runs the add-in's check against the stand-in and returns the version it announced. The
        /// update program it starts is not there, so nothing is copied over the tests' folder.
        /// </summary>
        private async Task<string> CheckForUpdate()
        {
            // SimpleIoc is process-wide, so the config service is registered only if no earlier
            // test has registered it.
            if (!SimpleIoc.Default.IsRegistered<IConfigService>())
            {
                SimpleIoc.Default.Register<IConfigService, ConfigService>();
            }
            var urls = SimpleIoc.Default.GetInstance<IConfigService>().GetUrlConfig();
            var webView = urls.WebView;
            var updateApp = UpdateManager.UpdateAppPath;
            string downloaded = null;
            // The handler sets downloaded only when OnDownloadCompleted fires, so null means that
            // no version was announced.
            EventHandler<string> completed = (sender, version) => downloaded = version;
            try
            {
                urls.WebView = _server.Url;
                // The new GUID folder name makes the path unique for each call; the folder itself
                // is never created.
                UpdateManager.UpdateAppPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "CalvoDor2.UpdateApp.exe");
                UpdateManager.OnDownloadCompleted += completed;

                await UpdateManager.CheckForUpdate();
                return downloaded;
            }
            finally
            {
                urls.WebView = webView;
                UpdateManager.UpdateAppPath = updateApp;
                UpdateManager.OnDownloadCompleted -= completed;
            }
        }

        [Fact]
        public async Task ANewerVersionIsDownloadedIntoTheUpdaterFolder()
        {
            // The manifest announces 99.0.0 with one file, which the check is expected to fetch
            // from updates/99.0.0/.
            await Put("updates/latest.json", "{\"LatestVersion\": \"99.0.0\", \"Files\": [\"CalvoDor2.Test.dll\"]}");
            await Put("updates/99.0.0/CalvoDor2.Test.dll", "new add-in");
            var file = Path.Combine(UpdateManager.UpdaterFolder, "CalvoDor2.Test.dll");
            try
            {
                Assert.Equal("99.0.0", await CheckForUpdate());
                Assert.True(UpdateManager.IsNewVersionFound && UpdateManager.NewVersionDownloaded);
                Assert.Equal("99.0.0", UpdateManager.Version.LatestVersion);
                // The downloaded file has to hold exactly the text that was uploaded, read back as
                // UTF-8.
                Assert.Equal("new add-in", File.ReadAllText(file, Encoding.UTF8));
            }
            finally
            {
                // The downloaded file is deleted so it does not stay in UpdaterFolder for later
                // tests.
                File.Delete(file);
            }
        }

        [Fact]
        public async Task AVersionWhoseFilesDidNotAllArriveIsNotAnnounced()
        {
            // Running the previous test first leaves Version at 99.0.0 and NewVersionDownloaded
            // true. The assertions below then show that a 99.1.0 whose file is missing clears the
            // flag and leaves Version unchanged.
            await ANewerVersionIsDownloadedIntoTheUpdaterFolder();
            await Put("updates/latest.json", "{\"LatestVersion\": \"99.1.0\", \"Files\": [\"Missing.dll\"]}");

            Assert.Null(await CheckForUpdate());
            // What a sign-in announces (PowerPointMain.OnUserLoadedMessageReceived).
            Assert.False(UpdateManager.NewVersionDownloaded);
            Assert.NotEqual("99.1.0", UpdateManager.Version.LatestVersion);
        }
    }
}
