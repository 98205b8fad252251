/*
 * Drives the started add-in's ribbon commands against six blank slides. The message box service in
 * the IoC container is swapped for a fake that records each alert's icon and returns a preset
 * answer. The constructor starts the add-in, registers the fake and sets a Basic, non-Pro user.
 * Dispose shuts the add-in down and registers MessageBoxService again, so later tests in the
 * collection get the real service back. Some tests reach private PowerPointMain methods through
 * reflection and check what reached the web view in WebViewStandIn.Posted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Calvodor2.PowerPoint;
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.Services.Interfaces;
using Calvodor2.PowerPoint.ViewModel;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Services;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.ViewModel.Activities;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using CalvoDor2.Tests.Start;
using Stubs;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.PptTags;
using Xunit;
using ControlsActivityType = CalvoDor2.Controls.Enums.ActivityType;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

namespace CalvoDor2.Tests.PowerPoint
{
    /// <summary>
    /// The ribbon's edit-mode commands on a started add-in, with every alert answered by the test.
    /// </summary>
    [Collection(PptFixture.Collection)]
    public class EditCommandsTests : IDisposable
    {
        /// <summary>
        /// Shown keeps every alert's icon in order, so a test can count them or look at the last
        /// one. Answer is returned for every question and stays false unless a test sets it.
        /// </summary>
        private class Alerts : IMessageBoxService
        {
            public bool Answer;
            public readonly List<AlertDialogIcon> Shown = new List<AlertDialogIcon>();
            public bool ShowAlert(string text, AlertDialogIcon icon, IntPtr owner = default, bool isShowdialog = true)
            {
                Shown.Add(icon);
                return Answer;
            }
            public void CloseAlert() { }
        }

        private readonly Application _application = new Application();
        private readonly ThisAddIn _addIn;
        private readonly Alerts _alerts = new Alerts();
        private readonly Presentation _presentation;

        public EditCommandsTests()
        {
            _addIn = StartTests.StartAddIn(_application);
            // Whatever the start registered is unregistered before the fake goes in. The factory
            // then hands back this test's own instance each time.
            SimpleIoc.Default.Unregister<IMessageBoxService>();
            SimpleIoc.Default.Register<IMessageBoxService>(() => _alerts);
            // A signed-in Basic user without Pro, whose limits the first test checks: one button a
            // slide and five in the presentation.
            SimpleIoc.Default.GetInstance<IConfigService>().GetConfig().UserInfo = new UserInfo
            {
                WebviewSettings = new WebviewSettings(),
                User = new User { IsOnPro = false, UserSubscription = new UserSubscription { PlanType = PlanType.Basic } }
            };
            _presentation = _application.Presentations.Add();
            // Six slides, one more than the five buttons a Basic user may have, so the first test
            // can reach the limit.
            for (int i = 1; i <= 6; i++)
            {
                _presentation.Slides.Add(i, PpSlideLayout.ppLayoutBlank);
            }
        }

        public void Dispose()
        {
            _addIn.OnShutdown();
            SimpleIoc.Default.Unregister<IMessageBoxService>();
            SimpleIoc.Default.Register<IMessageBoxService, MessageBoxService>();
        }

        [Fact]
        public void ABasicUserGetsOneButtonASlideAtMostFiveAndNoAiActivity()
        {
            _presentation.Slides[1].Select();
            _addIn.Ribbon.InsertActivity(ControlsActivityType.WordCloud);
            var button = _presentation.Slides[1].GetActivityButton();
            Assert.Equal(MsoShapeType.msoPicture, button.Type);
            Assert.Equal(ActivityType.WordCloud, button.GetActivity().ActivityType);
            // The square picture keeps its proportions at the button's width.
            Assert.Equal(175, button.Width, 0);
            Assert.Equal(button.Width, button.Height);

            // A second activity on a slide that already has one is refused with a warning, and no
            // second shape is added.
            _addIn.Ribbon.InsertActivity(ControlsActivityType.MultipleChoice);
            Assert.Single(_presentation.Slides[1].Shapes.Cast<Shape>());
            Assert.Equal(AlertDialogIcon.Warning, Assert.Single(_alerts.Shown));

            _presentation.Slides[2].Select();
            // Asked through IActivityService directly, the AI question type comes back as (false,
            // true) and leaves slide 2 without a button.
            Assert.Equal((false, true), SimpleIoc.Default.GetInstance<IActivityService>().InsertActivity(ActivityType.GenerateQuestionAIMCQ, false));
            Assert.Null(_presentation.Slides[2].GetActivityButton());

            // Slide 1 already holds the word cloud, so only slides 2 to 5 get a button. That makes
            // five, and the insert on slide 6 is refused with the upgrade alert.
            for (int i = 2; i <= 6; i++)
            {
                _presentation.Slides[i].Select();
                _addIn.Ribbon.InsertActivity(ControlsActivityType.MultipleChoice);
            }
            Assert.Equal(5, _presentation.Slides.Cast<Slide>().Count(s => s.GetActivityButton() != null));
            Assert.Equal(AlertDialogIcon.Upgrade, _alerts.Shown.Last());
        }

        [Fact]
        public void WithNoUserSignedInTheRibbonStillInsertsAnActivity()
        {
            // What signing out leaves in the settings.
            SimpleIoc.Default.GetInstance<IConfigService>().GetConfig().UserInfo = new UserInfo { WebviewSettings = new WebviewSettings() };
            _presentation.Slides[1].Select();

            _addIn.Ribbon.InsertActivity(ControlsActivityType.WordCloud);

            Assert.Equal(ActivityType.WordCloud, _presentation.Slides[1].GetActivityButton()?.GetActivity().ActivityType);
        }

        [Fact]
        public void FillInTheBlanksOnAnAiQuizSlideTakesItsAnswersAsBlanks()
        {
            var slide = _presentation.Slides[2];
            // This metadata marks slide 2 as an AI quiz slide with a fill-in-the-blanks answer,
            // which the ribbon insert below reads.
            slide.AddAiQuizSlideMetadata(new InsertAiQuizSlideInfo { Question = "What goes into concrete?", QuestionType = QuestionType.FillInTheBlanks, Answer = "cement, sand and water" });
            slide.Select();

            _addIn.Ribbon.InsertActivity(ControlsActivityType.FillinBlanks);

            var blanks = (FillinBlanksActivity)slide.GetActivityButton().GetActivity().ActivityBase;
            Assert.Equal(3, blanks.NumberOfBlanks);
            // The answer text yields three blanks. Each CorrectAnswers entry is itself a JSON
            // array of strings holding exactly one of cement, sand and water.
            Assert.Equal(new[] { "cement", "sand", "water" }, blanks.CorrectAnswers.Select(a => Assert.Single(Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(a))));
        }

        [Fact]
        public void APlayOptionChangedInThePanelIsOnTheButtonsTag()
        {
            var shown = ActivityShownWhenSelected(MultipleChoiceButton());

            // Setting StartWithSlide on a panel view model built on the shown activity is enough
            // for the tag to change. The assertion reads the tag back fresh from the button.
            new MultipleChoiceUserControlViewModel(shown.Activity, true, null, IntPtr.Zero).StartWithSlide = true;

            Assert.True(_presentation.Slides[1].GetActivityButton().GetActivity().ActivityBase.StartWithSlide);
        }

        [Fact]
        public void TheActivityPaneComesBackAfterTheDraggablePane()
        {
            var button = MultipleChoiceButton();
            // The draggable objects pane is opened first, then the activity pane, so the check
            // covers selecting a button after the switch.
            _addIn.Ribbon.ShowDraggableObjects();
            _addIn.Ribbon.ShowActivityPane();

            Assert.Equal(ActivityType.MultipleChoice, ActivityShownWhenSelected(button)?.Activity?.ActivityType);
        }

        private Shape MultipleChoiceButton()
        {
            var button = PptFixture.AddButton(_presentation.Slides[1]);
            button.InsertActivity(Activity.GetActivity(ActivityType.MultipleChoice));
            return button;
        }

        /// <summary>
        /// What the add-in sends the task pane when the user selects the button.
        /// </summary>
        private ActivityControlMessage ActivityShownWhenSelected(Shape button)
        {
            ActivityControlMessage shown = null;
            // The presentation's FullName is the token, so only messages for this presentation are
            // caught. The test relies on selection sending the message before Select returns,
            // since it unregisters right after.
            Messenger.Default.Register<ActivityControlMessage>(this, _presentation.FullName, m => shown = m);
            button.Select();
            Messenger.Default.Unregister(this);
            return shown;
        }

        [Fact]
        public void ThePresentationToolInsertsItsPictureSlideAfterTheCurrentSlide()
        {
            _presentation.Slides[2].Select();

            // What the page's FinishPresentationToolLoaded runs before it starts the show.
            var insert = typeof(PowerPointMain).GetMethod("InsertPresentationToolImageAsSlide", BindingFlags.NonPublic | BindingFlags.Instance);
            // With slide 2 current, the picture slide goes in at index 3, which the private method
            // returns, and the count grows from six to seven.
            Assert.Equal(3, insert.Invoke(_addIn.GetPowerPointMain(_presentation), null));

            Assert.Equal(7, _presentation.Slides.Count);
            Assert.Contains(_presentation.Slides[3].Shapes.Cast<Shape>(), s => s.Type == MsoShapeType.msoPicture);
        }

        [Fact]
        public void TheLeaderboardOutsideAShowGoesToTheEditModeWebView()
        {
            // The list is cleared under a lock on itself, so only posts made during this test are
            // counted.
            lock (WebViewStandIn.Posted) WebViewStandIn.Posted.Clear();

            _addIn.Ribbon.LeaderBoard();

            // Outside a show, the leaderboard request goes out as exactly one post, to the
            // edit-mode instance, with the LeaderboardUpdate status.
            Assert.Equal(new[] { "EditModeWebviewInstance: " + PayloadStatus.LeaderboardUpdate }, WebViewStandIn.Posted);
        }

        [Fact]
        public void DraggableObjectsAreOutlinedInTheIndicatorColour()
        {
            var slide = _presentation.Slides[2];
            slide.Select();
            var movable = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 100, 100, 50, 50);
            movable.AddMovableAssetsMeta();

            // Sent with the presentation's FullName as token, the same token
            // ActivityShownWhenSelected registers with.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new CalvoDor2.Controls.Messages.ShowDragableObjectsMessage(), _presentation.FullName);

            // The outline is expected as the last shape on the slide, a new shape distinct from
            // the movable rectangle.
            var indicator = slide.Shapes[slide.Shapes.Count];
            Assert.NotSame(movable, indicator);
            // PowerPoint reads .RGB as 0x00BBGGRR, the order ColorTranslator.ToOle gives.
            var coral = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(255, 120, 99));
            Assert.Equal(coral, indicator.Line.ForeColor.RGB);
            Assert.Equal(coral, indicator.Fill.ForeColor.RGB);
        }

        [Fact]
        public void CleanUpClearsResponsesAnnotationsWhiteboardsAndMovedObjects()
        {
            // Every alert is answered yes, so the clean-up commands go ahead. Three alerts in all
            // are expected by the end.
            _alerts.Answer = true;
            var first = _presentation.Slides[1];
            PptFixture.AddButton(first).InsertActivity(new Activity { ActivityId = "a1", ActivityBase = new ActivityBase { ActivityType = ActivityType.MultipleChoice, ActivityId = "a1" } });
            first.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, 10, 10, 50, 50).AddAnnotationsTag("session", "ink");
            var movable = first.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, 300, 200, 50, 50);
            movable.AddMovableAssetsMeta();
            // Moved after the meta was added at 300, so resetting should bring it back there.
            movable.Left = 700;
            _presentation.Slides[2].AddWhitebaordTagMetadata();

            _addIn.Ribbon.DeleteAllResponses();
            _addIn.Ribbon.DeleteAnnotationsAndWhiteboards();
            _addIn.Ribbon.ResetMovableObjects();

            // Deleting responses clears the activity id in the tag but keeps the button.
            Assert.Null(first.GetActivityButton().GetActivity().ActivityBase.ActivityId);
            // Deleting the whiteboard slide takes the count from six to five. Slide 1 keeps two
            // shapes, the button and the movable oval, once the annotated oval is gone.
            Assert.Equal(5, _presentation.Slides.Count);
            Assert.DoesNotContain(first.Shapes.Cast<Shape>(), s => s.HasAnnotationsTag());
            Assert.Equal(2, first.Shapes.Count);
            Assert.Equal(300, movable.Left);
            Assert.Equal(3, _alerts.Shown.Count);
        }

        [Fact]
        public async Task TheCurrentSlideGoesToTheWebViewAsAWhiteboardPicture()
        {
            _presentation.Slides[3].Select();
            lock (WebViewStandIn.Posted) WebViewStandIn.Posted.Clear();

            // What the page's ExportSlideAsImage runs; the message itself can't be made here, its
            // arguments wrap WebView2's own COM object.
            var send = typeof(PowerPointMain).GetMethod("SendCurrentSlideAsWhiteboard", BindingFlags.NonPublic | BindingFlags.Instance);
            // The private method is async. Awaiting its Task makes sure the post has happened
            // before the check.
            await (Task)send.Invoke(_addIn.GetPowerPointMain(_presentation), null);

            // Only the status is checked, through the suffix after the instance name.
            Assert.Single(WebViewStandIn.Posted, p => p.EndsWith(": " + PayloadStatus.InsertSlideAsWhiteboard));
        }
    }
}
