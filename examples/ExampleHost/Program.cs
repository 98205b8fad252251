// Does PowerPoint's part for the add-in on the stand-in (stubs/Office): creates the Application,
// makes a presentation whose slides carry activity buttons, loads the add-in as the VSTO runtime
// would, runs a slide show through it and ends it, and prints what the add-in did. Paths that
// need a WPF window (web views, task pane, overlays) fail here and are logged by the add-in.
using System;
using System.Threading;
using Calvodor2.PowerPoint;
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Services.Interfaces;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Stubs;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

namespace ExampleHost
{
    internal static class Program
    {
        /// <summary>
        /// Slide i + 1 gets ButtonTypes[i], so slides 1 to 7 each carry one activity button, in
        /// this order.
        /// </summary>
        private static readonly ActivityType[] ButtonTypes =
        {
            ActivityType.MultipleChoice, ActivityType.FillinBlanks, ActivityType.WordCloud, ActivityType.ShortAnswers,
            ActivityType.SlideDrawing, ActivityType.AudioRecord, ActivityType.ImageUpload
        };

        private static void Main()
        {
            var application = new Application();
            // OnStartup has to run before anything reads SimpleIoc.Default, because the check on
            // the next line and the replacement below both depend on what it registered.
            var addIn = new ThisAddIn(application);
            addIn.OnStartup();
            Console.WriteLine("Add-in started: IActivityService, ITaskpaneService, ISlideShowBackendService registered: "
                + (SimpleIoc.Default.IsRegistered<IActivityService>() && SimpleIoc.Default.IsRegistered<ITaskpaneService>() && SimpleIoc.Default.IsRegistered<ISlideShowBackendService>()));

            // The web views need WPF and WebView2; here each keeps what the add-in posts to it.
            SimpleIoc.Default.Unregister<IShowWebViewService>();
            // The old registration is removed first so the interface has only one registration.
            // This comes after OnStartup, so whatever the add-in registered there is what gets
            // replaced. Later resolutions get WebViewStandIn.
            SimpleIoc.Default.Register<IShowWebViewService, WebViewStandIn>();

            var presentation = application.Presentations.Add();
            for (int i = 0; i < ButtonTypes.Length; i++)
            {
                // Each pass appends a blank slide at position i + 1 and draws a 200 by 45 point
                // rectangle at (20, 20) on it to serve as the button.
                var button = presentation.Slides.Add(i + 1, PpSlideLayout.ppLayoutBlank).Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 20, 20, 200, 45);
                // All the buttons share this one name, with exactly one per slide.
                button.Name = "btnFendelixActivityCp2";
                // Only the activity type is set. PrintButtons later reads the activity back
                // through GetActivity.
                button.InsertActivity(new Activity { ActivityBase = new ActivityBase { ActivityType = ButtonTypes[i] } });
            }
            // A last slide with no button makes 8 slides in all. PrintButtons skips this slide.
            presentation.Slides.Add(ButtonTypes.Length + 1, PpSlideLayout.ppLayoutBlank);
            Console.WriteLine($"PowerPoint: {presentation.FullName} with {presentation.Slides.Count} slides, {ButtonTypes.Length} with an activity button");
            // Both lookups are keyed by the presentation. A true result shows the add-in built its
            // per-presentation objects when Presentations.Add ran.
            Console.WriteLine($"Add-in: PowerPointMain for {presentation.FullName}: {addIn.GetPowerPointMain(presentation) != null}, SlideManagerService: {addIn.GetSlideManagerService(presentation) != null}");

            Console.WriteLine("PowerPoint: the user clicks Sign in on the ribbon");
            addIn.Ribbon.SignIn();

            // What a sign-in leaves in the settings: a user on the Basic plan.
            var config = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig();
            // This overwrites whatever SignIn left in UserInfo with a fixed Basic-plan user. It
            // has to happen before Run, so the add-in's slide-show code finds a signed-in user.
            config.UserInfo = new UserInfo { WebviewSettings = new WebviewSettings(), User = new User { Email = "teacher@example.org", UserSubscription = new UserSubscription { PlanType = PlanType.Basic } } };

            Console.WriteLine("PowerPoint: runs the slide show");
            var window = presentation.SlideShowSettings.Run();
            // The reference comparison checks that the add-in attached its slide manager to the
            // exact window that Run returned.
            Console.WriteLine($"Add-in: in slide show: {PresentationStatus.IsInSlideShow}, slide manager on the show's window: {addIn.GetSlideManagerService(presentation).SlideShowWindow == window}, overlays: "
                + (addIn.GetSlideShowInstance(presentation) != null ? "started" : "not started (they need WPF's dispatcher thread; the add-in's log says why)"));
            PrintButtons(presentation);

            // Three advances. After each one, the program prints the position the view reports.
            for (int i = 0; i < 3; i++)
            {
                window.View.Next();
                Console.WriteLine($"PowerPoint: next, on slide {window.View.CurrentShowPosition}");
            }

            Console.WriteLine("PowerPoint: ends the slide show");
            window.View.Exit();
            // This waits up to 10000 ms for the add-in to clear IsInSlideShow after Exit. On
            // timeout, SpinUntil returns false, which is ignored, and the next line prints
            // whatever state was reached.
            SpinWait.SpinUntil(() => !PresentationStatus.IsInSlideShow, 10000);
            Console.WriteLine($"Add-in: in slide show: {PresentationStatus.IsInSlideShow}, slide manager on a show's window: {addIn.GetSlideManagerService(presentation).SlideShowWindow != null}");
            PrintButtons(presentation);

            Console.WriteLine("Add-in posted to its web views:");
            // The listing runs under a lock on Posted itself. That way it cannot interleave with
            // any code that locks the same object to add to it.
            lock (WebViewStandIn.Posted)
            {
                foreach (var posted in WebViewStandIn.Posted) Console.WriteLine("  " + posted);
            }

            // Unloading comes last, after the show has ended and the posts have been printed.
            addIn.OnShutdown();
            Console.WriteLine("PowerPoint: add-in unloaded");
        }

        private static void PrintButtons(Presentation presentation)
        {
            foreach (Slide slide in presentation.Slides)
            {
                var button = slide.GetActivityButton();
                // Slides without an activity button, such as the last one, print nothing.
                if (button == null) continue;
                var activity = button.GetActivity();
                // Visible is compared with msoTrue because Office's tri-state true is -1, and
                // msoCTrue (1) would not match.
                Console.WriteLine($"  slide {slide.SlideIndex}: {activity.ActivityType}, locked: {activity.IsLocked}, button visible: {button.Visible == MsoTriState.msoTrue}");
            }
        }
    }
}
