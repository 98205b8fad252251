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

        [Fact]
        public async Task ANewerVersionIsDownloadedIntoTheUpdaterFolder()
        {
            using (var client = new HttpClient())
            {
                (await client.PutAsync(_server.Url + "updates/latest.json", new StringContent("{\"LatestVersion\": \"99.0.0\", \"Files\": [\"CalvoDor2.Test.dll\"]}"))).EnsureSuccessStatusCode();
                (await client.PutAsync(_server.Url + "updates/99.0.0/CalvoDor2.Test.dll", new StringContent("new add-in"))).EnsureSuccessStatusCode();
            }
            if (!SimpleIoc.Default.IsRegistered<IConfigService>())
            {
                SimpleIoc.Default.Register<IConfigService, ConfigService>();
            }
            var urls = SimpleIoc.Default.GetInstance<IConfigService>().GetUrlConfig();
            var webView = urls.WebView;
            string downloaded = null;
            EventHandler<string> completed = (sender, version) => downloaded = version;
            var file = Path.Combine(UpdateManager.UpdaterFolder, "CalvoDor2.Test.dll");
            try
            {
                urls.WebView = _server.Url;
                UpdateManager.OnDownloadCompleted += completed;

                await UpdateManager.CheckForUpdate();

                Assert.Equal("99.0.0", downloaded);
                Assert.True(UpdateManager.IsNewVersionFound && UpdateManager.NewVersionDownloaded);
                Assert.Equal("99.0.0", UpdateManager.Version.LatestVersion);
                Assert.Equal("new add-in", File.ReadAllText(file, Encoding.UTF8));
            }
            finally
            {
                urls.WebView = webView;
                UpdateManager.OnDownloadCompleted -= completed;
                File.Delete(file);
            }
        }
    }
}
