/*
 * Checks that ConfigService writes its settings to a JSON file, so that a second instance on the
 * same path reads them back. Fields that were never set read as their defaults. A malformed file
 * leaves the service on its local defaults instead of failing.
 */
using System;
using System.IO;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Services;
using Xunit;

namespace CalvoDor2.Tests.Core
{
    public class ConfigServiceTests
    {
        [Fact]
        public void SavedSettingsAreReadBackByANewService()
        {
            // The GUID folder does not exist yet, so saving has to create it.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "config.json");
            var service = new ConfigService(path);
            var config = service.GetConfig();
            config.UserInfo = new UserInfo { User = new User { Email = "teacher@example.com" }, WebviewSettings = new WebviewSettings() };
            config.Language = "de";
            config.LastManualSignIn = new DateTime(2026, 1, 2, 3, 4, 5);
            service.GetUrlConfig().FileApp = "http://127.0.0.1:6000/";
            // This is set before saving but reads back false, so the flag is not carried through
            // the file.
            config.IsDialogShowing = true;
            service.SaveConfig();

            var read = new ConfigService(path);

            Assert.Equal("teacher@example.com", read.GetConfig().UserInfo.User.Email);
            Assert.Equal("de", read.GetConfig().Language);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), read.GetConfig().LastManualSignIn);
            Assert.Equal("http://127.0.0.1:6000/", read.GetUrlConfig().FileApp);
            Assert.Equal(ConfigService.DefaultServerUrl, read.GetUrlConfig().WebView);
            Assert.False(read.GetConfig().IsDialogShowing);
        }

        [Fact]
        public void UnreadableFileGivesTheLocalDefaults()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            // Writing broken JSON checks that the constructor recovers instead of throwing.
            File.WriteAllText(path, "{ not json");

            var urls = new ConfigService(path).GetUrlConfig();

            Assert.Equal("http://127.0.0.1:5050/", urls.ApiApp);
            Assert.Equal("http://127.0.0.1:5050/", urls.StorageApp);
        }
    }
}
