/*
 * Starts the add-in on a fresh PowerPoint Application and follows it through its life: service
 * registration and the parts kept for each presentation, ribbon commands, messages reaching web
 * views, slide-show start and end, and activity buttons. StartAddIn is the shared start-up used
 * here and by ServerJobsTests, and PresentationWithButtons builds a deck with one activity button
 * on each slide. Messages go through MessengerHelper.BroadcastMessage, some addressed by a
 * presentation name. WebViewStandIn records what would be posted to a web view in its static
 * Posted list, which the tests clear under a lock before acting. Every test calls OnShutdown in
 * finally so the static state is torn down for the next test.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Calvodor2.PowerPoint;
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Services.Activities;
using Calvodor2.PowerPoint.Services.Interfaces;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Model;
using CalvoDor2.Controls.Services;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.ViewModel.Activities;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.DTO.Activities;
using Stubs;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using Xunit;

namespace CalvoDor2.Tests.Start
{
    /// <summary>
    /// The add-in keeps its state in statics (Globals, SimpleIoc, Messenger, PresentationStatus),
    /// so these run one at a time with the other tests of the add-in.
    /// </summary>
    [Collection("PowerPoint add-in")]
    public class StartTests
    {
        /// <summary>
        /// Loads the add-in as the VSTO runtime would, before any presentation is open. The
        /// services that hold PowerPoint's Application are dropped first, so they are made again
        /// for this test's Application; the web views, which need WPF, are stood in for.
        /// </summary>
        internal static ThisAddIn StartAddIn(Application application)
        {
            if (SimpleIoc.Default.IsRegistered<IActivityService>()) SimpleIoc.Default.Unregister<IActivityService>();
            if (SimpleIoc.Default.IsRegistered<ITaskpaneService>()) SimpleIoc.Default.Unregister<ITaskpaneService>();
            var addIn = new ThisAddIn(application);
            addIn.OnStartup();
            // ViewModelLocator stops at the first registration that fails, e.g. where another test
            // registered IConfigService first; these two are the ones the start asks for.
            if (!SimpleIoc.Default.IsRegistered<IMessageBoxService>()) SimpleIoc.Default.Register<IMessageBoxService, MessageBoxService>();
            if (!SimpleIoc.Default.IsRegistered<ICalvoDorService>()) SimpleIoc.Default.Register<ICalvoDorService, CalvoDorService>();
            // Unregistering first lets the web-view service be replaced unconditionally, so every
            // web view the add-in opens is a WebViewStandIn.
            if (SimpleIoc.Default.IsRegistered<IShowWebViewService>()) SimpleIoc.Default.Unregister<IShowWebViewService>();
            SimpleIoc.Default.Register<IShowWebViewService, WebViewStandIn>();
            return addIn;
        }

        private static Presentation PresentationWithButtons(Application application, params ActivityType[] types)
        {
            var presentation = application.Presentations.Add();
            for (int i = 0; i < types.Length; i++)
            {
                // Slide i + 1 gets types[i], so the slide order matches the order of the
                // arguments.
                var button = presentation.Slides.Add(i + 1, PpSlideLayout.ppLayoutBlank).Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 20, 20, 200, 45);
                button.Name = "btnFendelixActivityCp2";
                // Only the activity type is set; no ActivityId is given.
                button.InsertActivity(new Activity { ActivityBase = new ActivityBase { ActivityType = types[i] } });
            }
            return presentation;
        }

        [Fact]
        public void StartUpRegistersTheServicesAndGivesEveryPresentationItsParts()
        {
            var application = new Application();
            var addIn = StartAddIn(application);
            try
            {
                var first = PresentationWithButtons(application, ActivityType.MultipleChoice);
                Assert.True(SimpleIoc.Default.IsRegistered<IActivityService>());
                Assert.True(SimpleIoc.Default.IsRegistered<ITaskpaneService>());
                Assert.True(SimpleIoc.Default.IsRegistered<IInsertSlideService>());
                Assert.True(SimpleIoc.Default.IsRegistered<IGenerateCsvService>());
                Assert.True(SimpleIoc.Default.IsRegistered<IExportPdfService>());
                Assert.True(SimpleIoc.Default.IsRegistered<ILibraryTemplateService>());
                Assert.True(SimpleIoc.Default.IsRegistered<ISlideShowBackendService>());
                Assert.NotNull(addIn.Ribbon);
                Assert.NotNull(addIn.GetPowerPointMain(first));
                Assert.NotNull(addIn.GetSlideManagerService(first));

                var second = application.Presentations.Add();
                Assert.NotNull(addIn.GetPowerPointMain(second));
                // Each presentation gets its own PowerPointMain.
                Assert.NotSame(addIn.GetPowerPointMain(first), addIn.GetPowerPointMain(second));

                // PowerPoint's events reach the wrapper.
                int selections = 0;
                // The handler counts selection changes; selecting one slide should raise exactly
                // one.
                addIn.PptEventsWrapper.WindowSelectionChange += sel => selections++;
                second.Slides.Add(1, PpSlideLayout.ppLayoutBlank).Select();
                Assert.Equal(1, selections);

                // A closed presentation's parts go with it.
                second.Close();
                // Closing removes the parts of the closed presentation but not those of the other
                // one.
                Assert.Null(addIn.GetPowerPointMain(second));
                Assert.NotNull(addIn.GetPowerPointMain(first));

                // A file opened again after closing is served by its new parts only.
                var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pptx");
                first.SaveCopyAs(path);
                // The file is opened and closed once, then opened again. A second set of parts
                // would answer the sign-in below if closing had not removed the first set.
                application.Presentations.Open(path).Close();
                application.Presentations.Open(path);
                lock (WebViewStandIn.Posted) WebViewStandIn.Posted.Clear();
                MessengerHelper.BroadcastMessage(new SignInMessage(), path);
                // Exactly one SignUp post means that only the newest parts answered the sign-in
                // addressed by path.
                Assert.Single(WebViewStandIn.Posted, p => p.EndsWith(": " + PayloadStatus.SignUp));
            }
            finally
            {
                addIn.OnShutdown();
            }
        }

        [Fact]
        public void TheRibbonsCommandsReachTheActivePresentationAndASignInRefreshesIt()
        {
            var application = new Application();
            var addIn = StartAddIn(application);
            try
            {
                application.Presentations.Add();
                lock (WebViewStandIn.Posted) WebViewStandIn.Posted.Clear();
                // Both commands go to the active presentation, the one just added, and each one
                // posts its own status.
                addIn.Ribbon.ShowLibrary();
                addIn.Ribbon.Upgrade();
                Assert.Contains(WebViewStandIn.Posted, p => p.EndsWith(": " + PayloadStatus.ToggleTemplateLibrary));
                Assert.Contains(WebViewStandIn.Posted, p => p.EndsWith(": " + PayloadStatus.ToggleDialog));

                // This is sent with no presentation name. The ribbon updates from LoginInfo: being
                // signed in hides sign-in, shows the upgrade and shows the name.
                MessengerHelper.BroadcastMessage(new RibbonInValidateMessage { Info = new LoginInfo { IsSignedIn = true, Name = "Ada Lovelace" } });
                Assert.False(addIn.Ribbon.IsSignInVisible);
                Assert.True(addIn.Ribbon.IsUpgradeVisible);
                Assert.Equal("Ada Lovelace", addIn.Ribbon.UserName);
            }
            finally
            {
                addIn.OnShutdown();
            }
        }

        [Fact]
        public void TheLeaderboardAndToolbarPanelMessagesReachTheActivitiesWebView()
        {
            // The service is built directly on a WebViewStandIn, so each post is recorded with the
            // prefix SlideShowWebviewInstance.
            var webView = new WebViewStandIn { WebViewName = "SlideShowWebviewInstance" };
            var activitiesWebViewService = new ActivitiesWebViewService(webView, "deck.pptx");
            try
            {
                lock (WebViewStandIn.Posted) WebViewStandIn.Posted.Clear();
                MessengerHelper.BroadcastMessage(new LeaderboardMessage());
                MessengerHelper.BroadcastMessage(new ToolbarMessage { Action = ToolbarAction.PickName });

                // Comparing the whole list checks both the order and that each message was posted
                // exactly once.
                Assert.Equal(new[] { "SlideShowWebviewInstance: " + PayloadStatus.LeaderboardUpdate, "SlideShowWebviewInstance: " + PayloadStatus.PickName }, WebViewStandIn.Posted);
            }
            finally
            {
                // Dispose is in finally, so the service is released even when the assertion fails.
                activitiesWebViewService.Dispose();
            }
        }

        /// <summary>
        /// ActivityView, a WPF window, initialises the shared view model at each show with the show's
        /// web view and presentation; ActivitiesWebViewService passes the page's participant count on
        /// under that name.
        /// </summary>
        [Fact]
        public void AfterAShowHasEndedASecondShowHandlesEachSlideShowMessageOnce()
        {
            var addIn = StartAddIn(new Application());
            // The view model is registered only if it is missing, and then taken as the shared
            // instance.
            if (!SimpleIoc.Default.IsRegistered<ActivitySlideShowControlViewModel>()) SimpleIoc.Default.Register<ActivitySlideShowControlViewModel>();
            var viewModel = SimpleIoc.Default.GetInstance<ActivitySlideShowControlViewModel>();
            int changes = 0;
            // Only SubmissionCount changes are counted; any other property adds 0.
            PropertyChangedEventHandler counted = (s, e) => changes += e.PropertyName == nameof(viewModel.SubmissionCount) ? 1 : 0;
            viewModel.PropertyChanged += counted;
            try
            {
                // The same view model is initialised twice, as two shows would do. If the first
                // subscription survived, show 2 would count 2 changes for a single message.
                for (int show = 1; show <= 2; show++)
                {
                    viewModel.Initialize(new WebViewStandIn(), null, "deck.pptx");
                    // The count is reset after Initialize, so changes raised by Initialize itself
                    // are not counted.
                    changes = 0;
                    MessengerHelper.BroadcastMessage(new UpdateParticipantCountMessage { Count = 3 }, "deck.pptx");
                    Assert.Equal(1, changes);
                }
            }
            finally
            {
                // The handler is removed because the view model is a shared singleton that stays
                // for later tests.
                viewModel.PropertyChanged -= counted;
                addIn.OnShutdown();
            }
        }

        /// <summary>
        /// ActivitiesWebViewService passes the page's voting start and stop on under the show's
        /// presentation name; here no activity was started from the button first.
        /// </summary>
        [Fact]
        public void AVotingStartAfterTheShowsStartRunsTheStopwatch()
        {
            var addIn = StartAddIn(new Application());
            if (!SimpleIoc.Default.IsRegistered<ActivitySlideShowControlViewModel>()) SimpleIoc.Default.Register<ActivitySlideShowControlViewModel>();
            var viewModel = SimpleIoc.Default.GetInstance<ActivitySlideShowControlViewModel>();
            try
            {
                // The activity is set on the view model directly, without starting one from a
                // button.
                viewModel.Activity = Activity.GetActivity(ActivityType.MultipleChoice);
                viewModel.Initialize(new WebViewStandIn(), null, "deck.pptx");

                MessengerHelper.BroadcastMessage(new VotingActionMessage { VotingAction = VotingAction.Started }, "deck.pptx");

                Assert.True(viewModel.ShowTimer);
                // IsActivityInProgress lives on the ActivityManager singleton, so it has to be
                // reset for later tests.
                Assert.True(ActivityManager.Instance.IsActivityInProgress);
            }
            finally
            {
                // Stopped is broadcast and Activity is cleared even if an assertion failed, so the
                // shared view model and ActivityManager do not carry a running activity into later
                // tests.
                MessengerHelper.BroadcastMessage(new VotingActionMessage { VotingAction = VotingAction.Stopped }, "deck.pptx");
                viewModel.Activity = null;
                addIn.OnShutdown();
            }
        }

        [Fact]
        public void ASlideShowLocksBasicPlanButtonsAndItsEndPutsThemBack()
        {
            var application = new Application();
            var addIn = StartAddIn(application);
            try
            {
                var presentation = PresentationWithButtons(application,
                    ActivityType.MultipleChoice, ActivityType.FillinBlanks, ActivityType.WordCloud, ActivityType.ShortAnswers,
                    ActivityType.SlideDrawing, ActivityType.MultipleChoice, ActivityType.WordCloud);
                // The Basic plan is set after the deck is built and before the show runs, so the
                // locks are applied when the show starts.
                SimpleIoc.Default.GetInstance<IConfigService>().GetConfig().UserInfo = new UserInfo
                {
                    WebviewSettings = new WebviewSettings(),
                    User = new User { UserSubscription = new UserSubscription { PlanType = PlanType.Basic } }
                };
                // The button ids are kept to show later that each button was replaced, not changed
                // in place.
                var buttonIds = presentation.Slides.Cast<Slide>().Select(s => s.GetActivityButton().Id).ToList();

                // Running the show applies the plan's locks. Slide 6 is a second MultipleChoice
                // and is still locked, so the limit counts activities, not types.
                var window = presentation.SlideShowSettings.Run();
                Assert.True(PresentationStatus.IsInSlideShow);
                Assert.Same(window, addIn.GetSlideManagerService(presentation).SlideShowWindow);
                // FIB is locked wherever it is; after the first five activities every one is.
                Assert.Equal(new[] { false, true, false, false, false, true, true },
                    presentation.Slides.Cast<Slide>().Select(s => s.GetActivityButton().GetActivity().IsLocked).ToArray());

                // Moving to the next slide puts the show in mid-session before the kick-out.
                window.View.Next();
                // Signed out by the server during the session: the add-in ends the show itself.
                MessengerHelper.BroadcastMessage(new CloseSlideShowViewMessage { IsKickedOut = true });
                // The show is done right after the broadcast, but IsInSlideShow is cleared later,
                // so it is polled for up to 10 seconds.
                Assert.Equal(PpSlideShowState.ppSlideShowDone, window.View.State);
                Assert.True(SpinWait.SpinUntil(() => !PresentationStatus.IsInSlideShow, 10000));
                Assert.Null(addIn.GetSlideManagerService(presentation).SlideShowWindow);
                foreach (Slide slide in presentation.Slides)
                {
                    // Each button is swapped for a fresh, unlocked and visible one.
                    var button = slide.GetActivityButton();
                    Assert.DoesNotContain(button.Id, buttonIds);
                    Assert.False(button.GetActivity().IsLocked);
                    // Comparing against msoFalse lets any state that is not hidden pass.
                    Assert.NotEqual(MsoTriState.msoFalse, button.Visible);
                }
            }
            finally
            {
                addIn.OnShutdown();
            }
        }

        [Fact]
        public void AChangeToTheLastActivityAfterTheShowHasEndedIsSavedOnItsButton()
        {
            var application = new Application();
            var addIn = StartAddIn(application);
            try
            {
                var presentation = PresentationWithButtons(application, ActivityType.MultipleChoice);
                var window = presentation.SlideShowSettings.Run();
                var slide = presentation.Slides[1];
                var activity = slide.GetActivityButton().GetActivity();
                // The slide 1 activity is made current, so after the show ends the manager still
                // knows which button to write to.
                addIn.GetSlideManagerService(presentation).SetCurrentActivityAndSlide(activity, slide);
                // Exit ends the show normally, not through the kick-out message used in the
                // previous test.
                window.View.Exit();
                Assert.True(SpinWait.SpinUntil(() => !PresentationStatus.IsInSlideShow, 10000));

                // Its panel can still change the activity the show ended on.
                activity.ActivityBase.StartWithSlide = true;
                // The change is announced with ActivityUpdateAction.PptShape; the activity stored
                // on the button must then show StartWithSlide.
                activity.NotifyActivityChanged(ActivityUpdateAction.PptShape);

                Assert.True(slide.GetActivityButton().GetActivity().ActivityBase.StartWithSlide);
            }
            finally
            {
                addIn.OnShutdown();
            }
        }

        [Fact]
        public void AButtonWithoutAnActivityDoesNotStopTheEndOfAShow()
        {
            var application = new Application();
            var addIn = StartAddIn(application);
            try
            {
                var presentation = PresentationWithButtons(application, ActivityType.MultipleChoice, ActivityType.WordCloud);
                // Deleting the activityModel tag leaves the button on slide 2 with no activity.
                presentation.Slides[2].GetActivityButton().Tags.Delete("activityModel");

                var window = presentation.SlideShowSettings.Run();
                window.View.Exit();

                // The show's end is reached despite the bare button: IsInSlideShow clears and
                // SlideShowWindow becomes null.
                Assert.True(SpinWait.SpinUntil(() => !PresentationStatus.IsInSlideShow, 10000));
                Assert.Null(addIn.GetSlideManagerService(presentation).SlideShowWindow);
            }
            finally
            {
                addIn.OnShutdown();
            }
        }
    }
}
