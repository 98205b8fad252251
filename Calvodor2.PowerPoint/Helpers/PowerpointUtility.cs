/*
 * Reads and changes PowerPoint state through the COM object model: the current slide and selection
 * in the editing view, button shapes found by name, document window handles and sizes, and slide
 * show windows. Most calls are wrapped in ComSafeExecutor.Execute. Each gets a fallback value (-1,
 * null, 0, false, IntPtr.Zero or an empty list), an operation label, a mode and module tag, and
 * often a guard condition. GetCurrentSlide builds on GetCurrentSlideIdx, GetDocumentWindowSize
 * builds on GetDocumentWindowHandler, and AddNewSlide turns to GetActiveSlideShowWindow when
 * reading its window fails. Whenever the active presentation is needed, it comes from
 * PptComSafe.GetActivePresentationSafe.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Core.Helpers;
using Calvodor2.Logging.Model;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.Utilities;
using User32 = NextOverlays.Utilities.User32;

namespace Calvodor2.PowerPoint.Helpers
{
    internal class PowerpointUtility
    {
        /// <summary>
        /// Static value shared across the add-in; it starts at 0 and only code in the same assembly
        /// can set it.
        /// </summary>
        public static int PresentationToolImageSlideId { get; internal set; } = 0;

        /// <summary>
        /// Returns the 1-based index of the slide being edited, with -1 given to the executor as
        /// its fallback. In normal view it reads the selection's slide range; when several slides
        /// are selected it takes the last one, so selecting slides 2 through 4 gives 4. Other views
        /// read the index from the view's current slide through a late-bound call.
        /// </summary>
        public static int GetCurrentSlideIdx()
        {
            return ComSafeExecutor.Execute(() =>
            {
                DocumentWindow window = Globals.ThisAddIn.Application.ActiveWindow;
                if (window.ViewType == PpViewType.ppViewNormal)
                {
                    try
                    {
                        // works only when a slide is selected in ppViewNormal mode
                        SlideRange slideRange = window.Selection.SlideRange;
                        int slideRangeCount = slideRange.Count;
                        if (slideRangeCount > 1)
                            return slideRange[slideRangeCount].SlideIndex;
                        else
                            return slideRange.SlideIndex;
                    }
                    catch (COMException ex) when (ex.HResult == -2147188160) // 0x80048240
                    {
                        // Reached when reading the selection's slide range raises this one COM
                        // error code; the view's current slide is used instead.
                        return (int)((dynamic)window.View.Slide).SlideIndex;
                    }
                }
                else
                {
                    return (int)((dynamic)window.View.Slide).SlideIndex;
                }
            }, () => -1, "PowerpointUtility.GetCurrentSlideIdx", PptMode.Edit, CpModule.PowerPoint,
                condition: () => Globals.ThisAddIn?.Application?.ActiveWindow != null);
        }

        /// <summary>
        /// Turns the index from GetCurrentSlideIdx into a Slide of the active presentation. It
        /// returns null when the index is -1 or 0, and the guard also rejects an index past the
        /// presentation's slide count.
        /// </summary>
        public static Slide GetCurrentSlide()
        {
            int idx = GetCurrentSlideIdx();
            if (idx > 0)
            {
                Presentation pres = PptComSafe.GetActivePresentationSafe();
                return ComSafeExecutor.Execute(() => pres?.Slides[idx], () => null,
                    "PowerpointUtility.GetCurrentSlide (pres.Slides[idx])", PptMode.Edit, CpModule.PowerPoint,
                    condition: () => pres != null && idx > 0 && idx <= pres.Slides.Count);
            }

            return null;
        }

        /// <summary>
        /// Gives the active window's selection only in normal view; any other view yields null,
        /// which is also the executor's fallback.
        /// </summary>
        public static Selection GetCurrentSelection()
        {
            return ComSafeExecutor.Execute(() =>
            {
                DocumentWindow window = Globals.ThisAddIn.Application.ActiveWindow;
                if (window.ViewType == PpViewType.ppViewNormal)
                {
                    return window.Selection;
                }
                else
                {
                    return null;
                }
            }, () => null, "PowerpointUtility.GetCurrentSelection", PptMode.Edit, CpModule.PowerPoint,
                condition: () => Globals.ThisAddIn?.Application?.ActiveWindow != null);
        }

        /// <summary>
        /// Counts the slides in the active window's selection by walking the slide range from 1 to
        /// its Count and fetching each slide. The result equals that Count when every fetch
        /// succeeds, and 0 is the fallback.
        /// </summary>
        public static int GetSelectSlidesCount()
        {
            return ComSafeExecutor.Execute(() =>
            {
                int count = 0;
                SlideRange slideRange = Globals.ThisAddIn.Application.ActiveWindow.Selection.SlideRange;
                int slideRangeCount = slideRange.Count;
                int idx = 1;
                for (int i = slideRangeCount; idx <= i; ++idx)
                {
                    Slide slide = slideRange[idx];
                    ++count;
                }

                return count;
            }, () => 0, "PowerpointUtility.GetSelectSlidesCount", PptMode.Edit, CpModule.PowerPoint,
                condition: () => Globals.ThisAddIn?.Application?.ActiveWindow?.Selection?.SlideRange != null);
        }

        /// <summary>
        /// Counts slides that carry a shape with either of the two button names, counting at most
        /// one per slide and stopping once five are found. Each counted button is also made visible
        /// as a side effect. Example: buttons on slides 1 and 3, with two on slide 3, give 2.
        /// </summary>
        public static int CountButtons(Presentation presentation)
        {
            return ComSafeExecutor.Execute(() =>
            {
                int buttonCount = 0;
                int slideCount = presentation.Slides.Count;
                for (int slideIdx = 1; slideIdx <= slideCount; ++slideIdx)
                {
                    Slide slide = presentation.Slides[slideIdx];
                    int shapeCount = slide.Shapes.Count;
                    for (int shapeIdx = 1; shapeIdx <= shapeCount; ++shapeIdx)
                    {
                        Shape shape = slide.Shapes[shapeIdx];
                        if (shape.Name == "btnFendelixActivityCp2" || shape.Name == "btnFendelixActivity")
                        {
                            shape.Visible = MsoTriState.msoTrue;
                            ++buttonCount;
                            // Only the first matching shape on a slide is counted and made
                            // visible; later matches on the same slide keep their visibility.
                            break;
                        }
                    }

                    // Slides after the fifth counted button are never visited, so their buttons
                    // are left as they are.
                    if (buttonCount == 5)
                        break;
                }

                return buttonCount;
            }, () => 0, "PowerpointUtility.CountButtons", PptMode.Edit, CpModule.PowerPoint,
                condition: () => presentation != null && presentation.Slides != null);
        }

        /// <summary>
        /// Returns true as soon as a second shape with either button name is seen on the slide; one
        /// match or none gives false.
        /// </summary>
        public static bool HasMoreThanOneButton(Slide s)
        {
            return ComSafeExecutor.Execute(() =>
            {
                int buttonCount = 0;
                int shapeCount = s.Shapes.Count;
                for (int idx = 1; idx <= shapeCount; ++idx)
                {
                    Shape shape = s.Shapes[idx];
                    if (shape.Name == "btnFendelixActivityCp2" || shape.Name == "btnFendelixActivity")
                    {
                        ++buttonCount;
                        if (buttonCount > 1)
                            return true;
                    }
                }

                return false;
            }, () => false, "PowerpointUtility.HasMoreThanOneButton", PptMode.Edit, CpModule.PowerPoint,
                condition: () => s != null && s.Shapes != null);
        }

        /// <summary>
        /// Wraps the raw window handle in Win32Window and hands it to WindowHelper as the current
        /// parent.
        /// </summary>
        internal static void SetParent(IntPtr Hwnd)
        {
            WindowHelper.SetCurrentParent(new Win32Window(Hwnd));
        }

        /// <summary>
        /// Passes the size, which may be null, straight to WindowHelper.SetSize.
        /// </summary>
        internal static void SetSlideSize(SizeF? size)
        {
            WindowHelper.SetSize(size);
        }

        /// <summary>
        /// Returns the bounds of the screen that holds the document window, not the window's own
        /// size, because Screen.FromHandle picks the monitor containing most of that window. An
        /// empty name means the active presentation's window.
        /// </summary>
        internal static SizeF GetDocumentWindowSize(string name = "")
        {
            Rectangle bounds = Screen.FromHandle(GetDocumentWindowHandler(name)).Bounds;
            return new SizeF(bounds.Width, bounds.Height);
        }

        internal static string GetActivePresentationName()
        {
            Presentation presentation = PptComSafe.GetActivePresentationSafe();
            return presentation?.FullName;
        }

        internal static Presentation GetActivePresentation()
        {
            return PptComSafe.GetActivePresentationSafe();
        }

        /// <summary>
        /// Finds the first window whose presentation Name equals the given name and returns the
        /// handle User32.GetRealParent gives for it. An empty name defaults to the active
        /// presentation's Name. With no match it uses the active window's handle, and IntPtr.Zero
        /// is the fallback. Matching uses Name rather than FullName, so two open files with the
        /// same name in different folders resolve to whichever window comes first.
        /// </summary>
        internal static IntPtr GetDocumentWindowHandler(string name = "")
        {
            return ComSafeExecutor.Execute(() =>
            {
                if (string.IsNullOrEmpty(name))
                {
                    Presentation presentation = PptComSafe.GetActivePresentationSafe();
                    name = presentation?.Name;
                }

                DocumentWindows documentWindows = Globals.ThisAddIn.Application.Windows;
                {
                    int windowCount = documentWindows.Count;
                    for (int idx = 1; idx <= windowCount; ++idx)
                    {
                        DocumentWindow documentWindow = documentWindows[idx];
                        if (documentWindow.Presentation.Name == name)
                        {
                            return User32.GetRealParent(new IntPtr(documentWindow.HWND));
                        }
                    }
                }
                return User32.GetRealParent(new IntPtr(Globals.ThisAddIn.Application.ActiveWindow.HWND));
            }, () => IntPtr.Zero, "PowerpointUtility.GetDocumentWindowHandler", PptMode.Edit, CpModule.PowerPoint,
                condition: () => Globals.ThisAddIn?.Application?.Windows != null);
        }

        /// <summary>
        /// Inserts a blank slide right after the one the slide show is showing, so a show on slide
        /// 3 gets a new slide 4. The slide gets a fast push-left transition of 0.25 seconds that
        /// advances on click, its own background and no master shapes.
        /// </summary>
        internal static Slide AddNewSlide(SlideShowWindow slideShowWindow)
        {
            return ComSafeExecutor.Execute(() =>
            {
                int targetIndex = -1;

                try
                {
                    // If reading the current slide throws, the active slide show window is fetched
                    // again, but targetIndex stays -1, so the method returns null.
                    targetIndex = slideShowWindow.View.Slide.SlideIndex + 1;
                }
                catch (Exception)
                {
                    slideShowWindow = GetActiveSlideShowWindow();
                }

                if (targetIndex == -1)
                {
                    return null;
                }

                Slide newSlide = slideShowWindow.Presentation.Slides.Add(targetIndex, PpSlideLayout.ppLayoutBlank);

                SlideShowTransition transition = newSlide.SlideShowTransition;
                transition.EntryEffect = PpEntryEffect.ppEffectPushLeft;
                transition.Speed = PpTransitionSpeed.ppTransitionSpeedFast;
                transition.Duration = 0.25f;
                transition.AdvanceOnClick = MsoTriState.msoTrue;

                // With both set to false, the slide keeps its own background and does not show
                // shapes placed on the master.
                newSlide.FollowMasterBackground = Microsoft.Office.Core.MsoTriState.msoFalse;
                newSlide.DisplayMasterShapes = Microsoft.Office.Core.MsoTriState.msoFalse;

                return newSlide;
            }, () => null, "PowerpointUtility.AddNewSlide", PptMode.Slideshow, CpModule.FendeLix,
                condition: () => slideShowWindow != null && slideShowWindow.Presentation != null && slideShowWindow.Presentation.Slides != null);
        }

        /// <summary>
        /// Returns the active presentation's slide show window when at least one slide show is
        /// running, and null when none is. If reading that window throws, the first window in the
        /// application's slide show collection is used instead.
        /// </summary>
        internal static SlideShowWindow GetActiveSlideShowWindow()
        {
            SlideShowWindow activeWindow = null;

            var wins = ComSafeExecutor.Execute(
                () => Globals.ThisAddIn.Application.SlideShowWindows,
                () => null,
                "Application.SlideShowWindows (GetActiveSlideShowWindow)",
                PptMode.Slideshow, CpModule.FendeLix,
                condition: () => Globals.ThisAddIn?.Application != null
            );

            // The collection and its Count are read in separate executor calls, so each read has
            // its own label, and a null collection or a zero count leaves the result null.
            if (wins != null)
            {
                int count = ComSafeExecutor.Execute(
                    () => wins.Count,
                    () => 0,
                    "SlideShowWindows.Count (GetActiveSlideShowWindow)",
                    PptMode.Slideshow, CpModule.FendeLix
                );

                if (count > 0)
                {
                    try
                    {
                        var ap = PptComSafe.GetActivePresentationSafe();
                        activeWindow = ap?.SlideShowWindow;
                    }
                    catch (Exception)
                    {
                        activeWindow = ComSafeExecutor.Execute(
                            () => wins[1],
                            () => null,
                            "SlideShowWindows[1] (GetActiveSlideShowWindow)",
                            PptMode.Slideshow, CpModule.FendeLix
                        );
                    }
                }
            }

            return activeWindow;
        }

        /// <summary>
        /// Collects the FullName of each running slide show's presentation whose FullName differs
        /// from the given one, so a show of the current presentation is left out; an empty list is
        /// the fallback.
        /// </summary>
        internal static List<string> GetAllActiveSlideShowWindowPptNamesExceptThis(
            string currentSlideShowWindowPptName)
        {
            return ComSafeExecutor.Execute(() =>
            {
                List<string> result = new List<string>();
                SlideShowWindows slideShowWindows = Globals.ThisAddIn.Application.SlideShowWindows;
                int swCount = slideShowWindows.Count;
                for (int i = 1; i <= swCount; i++)
                {
                    SlideShowWindow window = slideShowWindows[i];
                    if (window.Presentation.FullName != currentSlideShowWindowPptName)
                    {
                        result.Add(window.Presentation.FullName);
                    }
                }

                return result;
            }, () => new List<string>(), "PowerpointUtility.GetAllActiveSlideShowWindowPptNamesExceptThis",
                PptMode.Slideshow, CpModule.FendeLix,
                condition: () => Globals.ThisAddIn?.Application?.SlideShowWindows != null);
        }

        /// <summary>
        /// Treats a window as live only if slide shows are running and both its HWND and View can
        /// be read. A read that fails leaves the executor's fallback, false, as the answer.
        /// </summary>
        public static bool IsSlideShowWindowValid(SlideShowWindow wn)
        {
            return ComSafeExecutor.Execute(() =>
            {
                if (wn == null)
                    return false;
                if (Globals.ThisAddIn.Application.SlideShowWindows.Count == 0)
                    return false;
                // accessing key members fails if the window is no longer valid
                _ = wn.HWND;
                _ = wn.View;
                return true;
            }, () => false, "PowerpointUtility.IsSlideShowWindowValid", PptMode.Slideshow, CpModule.FendeLix,
                condition: () => wn != null && Globals.ThisAddIn?.Application?.SlideShowWindows != null);
        }
    }
}
