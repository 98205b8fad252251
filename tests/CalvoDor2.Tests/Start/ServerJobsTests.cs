/*
 * Runs the add-in's server jobs against the HTTP server from ServerStubFixture. These are sign-in
 * and sign-out through PowerPointMain's private message handlers, expiry of a cached user,
 * downloading a library template into a deck, and fetching language files through
 * ILocalizationService. Each test starts the add-in with StartTests.StartAddIn and shuts it down
 * in finally. Tests that redirect URLs change both the registered IConfigService and a separate
 * ConfigService whose saved file the connection check reads, and they restore both afterwards.
 * Private members are reached by reflection: handlers through Handle, the settings file through
 * SavedConfig, and the localization HttpClient through its _client field.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Calvodor2.Logging;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Services.Interfaces;
using Calvodor2.PowerPoint.ViewModel;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services;
using CalvoDor2.Core.Services.Interfaces;
using CalvoDor2.Tests.Core;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using Xunit;

namespace CalvoDor2.Tests.Start
{
    /// <summary>
    /// The jobs that reach the server (the stand-in): sign-in state, the template library and the
    /// language files. The add-in reads its addresses from the settings it saves in app data.
    /// </summary>
    [Collection("PowerPoint add-in")]
    public class ServerJobsTests : IClassFixture<ServerStubFixture>
    {
        private readonly ServerStubFixture _server;

        public ServerJobsTests(ServerStubFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Runs the handler PowerPointMain.WebMessageReceived hands a message to. WebMessageReceived
        /// itself can't run under Mono: its body awaits a DispatcherOperation&lt;T&gt;, which Mono's
        /// WindowsBase lacks.
        /// </summary>
        private static Task Handle(PowerPointMain main, string handler, object argument)
        {
            // The handler has to be a non-public instance method that takes one argument and
            // returns a Task. A wrong name makes GetMethod return null, and the Invoke call then
            // throws NullReferenceException.
            return (Task)typeof(PowerPointMain).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, new[] { argument });
        }

        private static string SavedConfig(IConfigService config)
        {
            // Reads the text of the file that ConfigService saves to, found through its private
            // _path field, so the tests check what reached disk and not just what is in memory.
            // The cast assumes the instance is a ConfigService.
            return File.ReadAllText((string)typeof(ConfigService).GetField("_path", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(config));
        }

        [Fact]
        public async Task SignInLoadsTheServersUserAndSignOutClearsIt()
        {
            var application = new Application();
            var addIn = StartTests.StartAddIn(application);
            try
            {
                var config = SimpleIoc.Default.GetInstance<IConfigService>();
                // Clearing UserInfo makes the sign-in start with no cached user.
                config.GetConfig().UserInfo = null;
                var presentation = application.Presentations.Add();
                var main = addIn.GetPowerPointMain(presentation);

                // The sign-in is addressed to this presentation by its FullName.
                MessengerHelper.BroadcastMessage(new SignInMessage(), presentation.FullName);
                // LogInSuccessfully's data: the server's user.
                await Handle(main, "OnUserLoadedMessageReceived", new UserLoadedMessage { IsUserLoaded = true, User = JsonConvert.DeserializeObject<User>(
                    "{\"email\":\"ada@example.com\",\"isOnPro\":false,\"userProfile\":{\"firstName\":\"Ada\",\"lastName\":\"Lovelace\"}}") });

                // The ribbon shows the profile's first and last name joined by a space: Ada and
                // Lovelace give Ada Lovelace.
                Assert.Equal("Ada Lovelace", addIn.Ribbon.UserName);
                Assert.True(PresentationStatus.IsSignedIn);
                Assert.False(main.IsOnPro);
                // isOnPro is false in the server's user, so the ribbon offers the upgrade.
                Assert.True(addIn.Ribbon.IsUpgradeVisible);
                // Finding the email in the saved file shows that the sign-in was written to disk.
                Assert.Contains("ada@example.com", SavedConfig(config));

                // SignOut is handled on the add-in's UI thread: this one.
                DispatcherHelper.Reset();
                // Reset drops any dispatcher bound by an earlier test, so that Initialize can
                // capture this thread's dispatcher.
                DispatcherHelper.Initialize();
                // Invoke is not awaited; the assertions that follow rely on the handler finishing
                // its work on this thread before Invoke returns.
                typeof(PowerPointMain).GetMethod("OnUserUnloadedMessageReceived", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(main, new object[] { new UserUnloadedMessage { Status = PayloadStatus.SignOut } });
                Assert.False(PresentationStatus.IsSignedIn);
                // Sign-out clears User but keeps the UserInfo object, which is why this line does
                // not throw.
                Assert.Null(config.GetConfig().UserInfo.User);
                Assert.True(addIn.Ribbon.IsSignInVisible);
                Assert.DoesNotContain("ada@example.com", SavedConfig(config));
            }
            finally
            {
                LogService.ReSetConfiguredLogsFolder();
                addIn.OnShutdown();
            }
        }

        [Fact]
        public void ACachedUserIsKeptFor60DaysSinceTheLastManualSignIn()
        {
            var application = new Application();
            var addIn = StartTests.StartAddIn(application);
            try
            {
                var config = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig();
                // One case falls on each side of the limit: 59 days keeps the cached user and 60
                // days drops it.
                foreach (var (days, kept) in new[] { (59, true), (60, false) })
                {
                    config.UserInfo = new UserInfo { WebviewSettings = new WebviewSettings(), User = new User { Email = "ada@example.com" } };
                    config.LastManualSignIn = DateTime.Now.AddDays(-days);
                    // Adding a presentation is what runs the expiry check, so each case adds one.
                    application.Presentations.Add();
                    Assert.Equal(kept, config.UserInfo.User != null);
                    // An expired sign-in clears LastManualSignIn as well as the user.
                    Assert.Equal(kept, config.LastManualSignIn != null);
                }
            }
            finally
            {
                addIn.OnShutdown();
            }
        }

        [Fact]
        public async Task ALibraryTemplatesSlidesAreAddedAfterTheCurrentSlide()
        {
            var application = new Application();
            var addIn = StartTests.StartAddIn(application);
            try
            {
                var template = application.Presentations.Add();
                template.Slides.Add(1, PpSlideLayout.ppLayoutBlank);
                template.Slides.Add(2, PpSlideLayout.ppLayoutBlank);
                Directory.CreateDirectory(Path.Combine(_server.Folder, "templates"));
                // A copy is saved into the server's folder, so it is served at
                // templates/lesson.pptx.
                template.SaveCopyAs(Path.Combine(_server.Folder, "templates", "lesson.pptx"));
                template.Close();

                var deck = application.Presentations.Add();
                deck.Slides.Add(1, PpSlideLayout.ppLayoutBlank);
                deck.Slides.Add(2, PpSlideLayout.ppLayoutBlank);
                deck.Slides[1].Select();
                // A SlideID stays with its slide when slides are inserted before it, so it tracks
                // the deck's original slide 2.
                var second = deck.Slides[2].SlideID;
                // Slide 1 is selected, so the template's two slides go in at positions 2 and 3.
                // The original slide 2 moves to 4, giving 2 + 2 = 4 slides.
                await Handle(addIn.GetPowerPointMain(deck), "DownloadTemplate", _server.Url + "templates/lesson.pptx");
                Assert.Equal(4, deck.Slides.Count);
                Assert.Equal(second, deck.Slides[4].SlideID);
                // Only the deck is left open: the template was closed above, and the downloaded
                // copy must not stay open either.
                Assert.Single(application.Presentations.Cast<Presentation>());
            }
            finally
            {
                addIn.OnShutdown();
            }
        }

        [Fact]
        public void TheLanguageFileIsDownloadedAndReadElseEnglishStandsIn()
        {
            var application = new Application();
            var addIn = StartTests.StartAddIn(application);
            // The add-in's settings and its settings file in app data (which the connection check
            // reads) name the stand-in.
            var config = SimpleIoc.Default.GetInstance<IConfigService>();
            // Both URLs are saved first so that finally can restore them.
            var webView = config.GetUrlConfig().WebView;
            config.GetUrlConfig().WebView = _server.Url;
            var file = new ConfigService();
            var fileWebView = file.GetUrlConfig().WebView;
            file.GetUrlConfig().WebView = _server.Url;
            file.SaveConfig();
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Directory.CreateDirectory(Path.Combine(_server.Folder, "locales", "fr"));
                // The French file holds a single key, lang_common.btn_ok, which is enough to tell
                // a downloaded translation from the English fallback.
                File.WriteAllText(Path.Combine(_server.Folder, "locales", "fr", "translation-dotnet.json"), "{\"lang_common\":{\"btn_ok\":\"D'accord\"}}");
                var localization = SimpleIoc.Default.GetInstance<ILocalizationService>();

                // The task pane looks texts up before the download has landed.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr");
                // Before the download, the English text OK comes back even though the culture is
                // French.
                Assert.Equal("OK", TranslationHelper.Translate("lang_common.btn_ok"));
                // The app-data locale folder together with true means the server had the file.
                // Result blocks until the download has finished.
                Assert.Equal((Utility.GetBaseLocaleAppDataPath(), true), localization.GetLocalizationBasePath("fr").Result);
                Assert.Equal("D'accord", TranslationHelper.Translate("lang_common.btn_ok"));

                // No German file on the server: the installed English one is copied in.
                File.Delete(Utility.GetLocaleAppDataPath("en"));
                // false means that de was not downloaded and English was copied from the
                // installation instead.
                Assert.Equal((Utility.GetBaseLocaleAppDataPath(), false), localization.GetLocalizationBasePath("de").Result);
                Assert.Equal(File.ReadAllText(Utility.GetLocaleInstallationPath()), File.ReadAllText(Utility.GetLocaleAppDataPath("en")));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                // The downloaded French file is deleted so later tests start without it.
                File.Delete(Utility.GetLocaleAppDataPath("fr"));
                file.GetUrlConfig().WebView = fileWebView;
                file.SaveConfig();
                config.GetUrlConfig().WebView = webView;
                addIn.OnShutdown();
            }
        }

        [Fact]
        public void ALanguageDownloadThatTimesOutFallsBackToEnglish()
        {
            var application = new Application();
            var addIn = StartTests.StartAddIn(application);
            // A server that takes the connection and never answers.
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // The listener accepts TCP connections, but nothing reads or answers, so an HTTP
            // request waits until the client's timeout.
            silent.Start();
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var silentUrl = $"http://127.0.0.1:{((System.Net.IPEndPoint)silent.LocalEndpoint).Port}/";
            var config = SimpleIoc.Default.GetInstance<IConfigService>();
            var webView = config.GetUrlConfig().WebView;
            config.GetUrlConfig().WebView = silentUrl;
            var file = new ConfigService();
            var fileWebView = file.GetUrlConfig().WebView;
            file.GetUrlConfig().WebView = silentUrl;
            file.SaveConfig();
            try
            {
                // A separate LocalizationService is made so its HttpClient timeout can be cut to
                // one second without touching the registered service.
                var localization = new Calvodor2.PowerPoint.Services.LocalizationService();
                ((System.Net.Http.HttpClient)typeof(Calvodor2.PowerPoint.Services.LocalizationService).GetField("_client", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(localization)).Timeout = TimeSpan.FromSeconds(1);
                File.Delete(Utility.GetLocaleAppDataPath("en"));

                // After the one-second timeout, the sync for it returns false, and English is
                // restored from the installation file.
                Assert.False(localization.SyncLocalLangJsonWithServer("it").Result);
                Assert.Equal(File.ReadAllText(Utility.GetLocaleInstallationPath()), File.ReadAllText(Utility.GetLocaleAppDataPath("en")));
            }
            finally
            {
                // Stopping the listener releases its port.
                silent.Stop();
                file.GetUrlConfig().WebView = fileWebView;
                file.SaveConfig();
                config.GetUrlConfig().WebView = webView;
                addIn.OnShutdown();
            }
        }
    }
}
