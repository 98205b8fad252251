/*
 * Drives the add-in's snapshot insertion from start to end. ThisAddIn starts on a fresh
 * Application, the services it needs are registered if they are missing, and WebViewStandIn is
 * registered as the IShowWebViewService. The private InsertAsSlide of the presentation's main
 * object is then called by reflection with a JSON payload that holds a title and a crop rectangle.
 * The test checks that a picture slide appears after the selected slide and that the picture has
 * the cropped aspect ratio.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Calvodor2.PowerPoint;
using Calvodor2.PowerPoint.Services.Interfaces;
using CalvoDor2.Controls.Services;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.Services;
using CalvoDor2.Core.Services.Interfaces;
using Stubs;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

namespace CalvoDor2.Tests.PowerPoint
{
    [Collection(PptFixture.Collection)]
    public class SnapshotTests
    {
        /// <summary>
        /// The web view asks (InsertAsSlide) for a snapshot of its page, cropped, after the
        /// current slide; the page's web view is the example host's stand-in.
        /// </summary>
        [Fact]
        public async Task ASnapshotOfTheWebViewGoesInAfterTheCurrentSlide()
        {
            // These two are removed before start-up so that OnStartup registers them again for
            // this Application, not for one left behind by an earlier test.
            if (SimpleIoc.Default.IsRegistered<IActivityService>()) SimpleIoc.Default.Unregister<IActivityService>();
            if (SimpleIoc.Default.IsRegistered<ITaskpaneService>()) SimpleIoc.Default.Unregister<ITaskpaneService>();
            var application = new Application();
            var addIn = new ThisAddIn(application);
            addIn.OnStartup();
            if (!SimpleIoc.Default.IsRegistered<IMessageBoxService>()) SimpleIoc.Default.Register<IMessageBoxService, MessageBoxService>();
            if (!SimpleIoc.Default.IsRegistered<ICalvoDorService>()) SimpleIoc.Default.Register<ICalvoDorService, CalvoDorService>();
            // The web-view service is always replaced, so the snapshot is taken from
            // WebViewStandIn's page.
            if (SimpleIoc.Default.IsRegistered<IShowWebViewService>()) SimpleIoc.Default.Unregister<IShowWebViewService>();
            SimpleIoc.Default.Register<IShowWebViewService, WebViewStandIn>();
            try
            {
                var presentation = application.Presentations.Add();
                presentation.Slides.Add(1, PpSlideLayout.ppLayoutBlank);
                presentation.Slides.Add(2, PpSlideLayout.ppLayoutBlank);
                // Selecting slide 1 makes it the current slide, so the snapshot has to go in at
                // position 2.
                presentation.Slides[1].Select();
                var main = addIn.GetPowerPointMain(presentation);

                // InsertAsSlide is non-public, so it is looked up by reflection and its returned
                // Task is awaited. By the assertion below, the cropper [0,0,32,48] keeps a region
                // 32 wide and 48 high.
                await (Task)main.GetType().GetMethod("InsertAsSlide", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(main, new object[] { "{\"title\":\"From the web\",\"snapshotCropper\":[0,0,32,48]}" });

                Assert.Equal(3, presentation.Slides.Count);
                // The last picture on the new slide 2 is taken as the snapshot. Its aspect ratio,
                // 32/48 ≈ 0.67, is compared to two decimal places.
                var snapshot = presentation.Slides[2].Shapes.Where(s => s.Type == MsoShapeType.msoPicture).Last();
                // The 64x48 page cropped to its left half.
                Assert.Equal(32.0 / 48, snapshot.Width / snapshot.Height, 2);
            }
            finally
            {
                // OnShutdown runs even when an assertion fails, so the add-in's static state does
                // not leak into the next test in the collection.
                addIn.OnShutdown();
            }
        }
    }
}
