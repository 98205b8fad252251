/*
 * Drives a running PowerPoint slide show. Toolbar messages from the MVVM Light messenger are
 * routed to slide navigation, ending the show, and pen, laser, highlighter, eraser and arrow
 * pointer changes, while GetSlideInfo reads the current slide's id, text and notes. Most
 * PowerPoint object calls are wrapped in ComSafeExecutor with one retry and a 200 ms delay, and a
 * few steps send simulated keystrokes instead. All operations act on one shared slide show window
 * reference, which GetSlideInfo may replace with the currently active window, while focus always
 * goes to the handle given at construction. Navigation and the arrow-cursor reset are queued on
 * the slide show dispatcher; the other operations run on the calling thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using Calvodor2.PowerPoint.Helpers;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Core.DTO;
using Calvodor2.Logging;
using Microsoft.Office.Interop.PowerPoint;
using WindowsInput;
using WindowsInput.Native;
using CalvoDor2.Core.Helpers;
using GalaSoft.MvvmLight.Messaging;

namespace Calvodor2.PowerPoint.Services
{
    public class PptStateService
    {
        #region Properties & Fields - Non-Public

        /// <summary>
        /// Dispatcher of the slide show's thread; navigation and SetNormalCursor queue their work
        /// on it with BeginInvoke, so those calls return before the work runs.
        /// </summary>
        private readonly Dispatcher _slideShowDispatcher;
        /// <summary>
        /// Handle passed to SetFocus by FocusSlideShowWin; it is fixed at construction and is not
        /// updated when GetSlideInfo swaps the window reference.
        /// </summary>
        private readonly IntPtr _slideShowWindowHwnd;
        /// <summary>
        /// Not readonly because GetSlideInfo can replace it with the result of
        /// PowerpointUtility.GetActiveSlideShowWindow(); every later operation then uses the
        /// replaced reference.
        /// </summary>
        private SlideShowWindow _slideShowWindow;

        #endregion

        #region Public Methods

        /// <summary>
        /// Stores the dispatcher, window and handle, and subscribes to ToolbarMessage on the
        /// default messenger, so toolbar messages reach OnToolbarMessageReceived as soon as the
        /// instance exists.
        /// </summary>
        public PptStateService(Dispatcher slideShowDispatcher, SlideShowWindow slideShowWindow, IntPtr slideShowWindowHwnd)
        {
            LogService.LogDebug("Ctor: PptStateService()");
            _slideShowDispatcher = slideShowDispatcher;
            _slideShowWindow = slideShowWindow;
            _slideShowWindowHwnd = slideShowWindowHwnd;
            Messenger.Default.Register<ToolbarMessage>(this, OnToolbarMessageReceived);
        }

        /// <summary>
        /// The toolbar's pen, navigation and end buttons; its panel buttons go to the activities
        /// web view.
        /// </summary>
        private void OnToolbarMessageReceived(ToolbarMessage obj)
        {
            // Any action other than these four is ignored here; for Annotation, the message's
            // AnnotationType and PenType are passed on unchanged.
            if (obj.Action == ToolbarAction.Annotation) HandleAnnotations(obj.AnnotationType, obj.PenType);
            else if (obj.Action == ToolbarAction.Next) NavigateToNextSlide();
            else if (obj.Action == ToolbarAction.Previous) NavigateToPreviousSlide();
            else if (obj.Action == ToolbarAction.EndSlideShow) EndSlideShow();
        }

        #endregion

        /// <summary>
        /// Queues the advance on the slide show dispatcher and returns at once; the caller gets no
        /// result and no error.
        /// </summary>
        internal void NavigateToNextSlide()
        {
            _slideShowDispatcher.BeginInvoke(new Action(() =>
            {
                // Checked inside the queued action, so it reflects the window's state when the
                // work runs, not when the request was made.
                if (!PowerpointUtility.IsSlideShowWindowValid(_slideShowWindow))
                {
                    LogService.LogWarning("NavigateToNextSlide: SlideShowWindow is not valid. Skipping navigation.");
                    return;
                }

                try
                {
                    // Focus moves to the show window even if the Next call that follows then
                    // fails.
                    FocusSlideShowWin();
                    ComSafeExecutor.Execute(
                        action: () =>
                        {
                            _slideShowWindow.View.Next();
                            return;
                        },
                        fallback: () =>
                        {
                            // A failed Next is only logged; no keystroke fallback is tried, unlike
                            // EndSlideShow.
                            LogService.LogWarning("_slideShowWindow.View.Next() failed (COM error). Skipping navigation.");
                            return;
                        },
                        operationName: "View.Next (NavigateToNextSlide)",
                        pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                        cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                        maxRetries: 1,
                        delayMilliseconds: 200
                    );
                }
                catch
                {
                    // Reached only by exceptions that escape ComSafeExecutor or come from
                    // FocusSlideShowWin; they are swallowed after this warning.
                    LogService.LogWarning("_slideShowWindow.View does not exist.");
                }

                return;
            }));
        }

        /// <summary>
        /// Same flow as NavigateToNextSlide but calls View.Previous: queued on the dispatcher,
        /// validity checked when it runs, and failures logged and swallowed.
        /// </summary>
        internal void NavigateToPreviousSlide()
        {
            _slideShowDispatcher.BeginInvoke(new Action(() =>
            {
                if (!PowerpointUtility.IsSlideShowWindowValid(_slideShowWindow))
                {
                    LogService.LogWarning("NavigateToPreviousSlide: SlideShowWindow is not valid. Skipping navigation.");
                    return;
                }

                try
                {
                    FocusSlideShowWin();
                    ComSafeExecutor.Execute(
                        action: () =>
                        {
                            _slideShowWindow.View.Previous();
                            return;
                        },
                        fallback: () =>
                        {
                            LogService.LogWarning("_slideShowWindow.View.Previous() failed (COM error). Skipping navigation.");
                            return;
                        },
                        operationName: "View.Previous (NavigateToPreviousSlide)",
                        pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                        cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                        maxRetries: 1,
                        delayMilliseconds: 200
                    );
                }
                catch
                {
                    LogService.LogWarning("_slideShowWindow.View does not exist.");
                }

                return;
            }));
        }

        /// <summary>
        /// Unlike navigation, this runs on the calling thread and does not first check the window
        /// with IsSlideShowWindowValid.
        /// </summary>
        internal void EndSlideShow()
        {
            try
            {
                FocusSlideShowWin();
                // Captured by the fallback lambda; it stays true unless ComSafeExecutor falls
                // back, which is how the check below learns that Exit failed.
                var success = true;
                ComSafeExecutor.Execute(
                    action: () =>
                    {
                        _slideShowWindow.View.Exit();
                        return;
                    },
                    fallback: () =>
                    {
                        success = false;
                        return;
                    },
                    operationName: "View.Exit (EndSlideShow)",
                    pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                    cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                    maxRetries: 1,
                    delayMilliseconds: 200
                );
                // When Exit failed, an Escape key press is sent instead; it relies on the focus
                // set at the start of the method still being on the show window.
                if (!success)
                {
                    // Fallback: simulate ESC key to exit slideshow
                    var inputSimulator = new InputSimulator();
                    inputSimulator.Keyboard.KeyPress(VirtualKeyCode.ESCAPE);
                    LogService.LogWarning("Fallback: Sent ESC key to exit slideshow.");
                }
            }
            catch
            {
                LogService.LogWarning("_slideShowWindow.View deos not exist.");
            }
        }

        /// <summary>
        /// Maps an annotation choice to one pointer setter; AnnotationType values without a branch
        /// do nothing. Only the Pen branch reads penType, and any pen type other than White or Red
        /// gives black. For example, PenType.Red passes 255, which in the BGR form is full red with
        /// no green or blue.
        /// </summary>
        public void HandleAnnotations(AnnotationType annotationType, PenType penType = PenType.Black)
        {
            if (annotationType == AnnotationType.NormalCursor)
            {
                SetNormalCursor();
            }
            else if (annotationType == AnnotationType.Laser)
            {
                SetLaser();
            }
            else if (annotationType == AnnotationType.Highlighter)
            {
                SetHighlighter();
            }
            else if (annotationType == AnnotationType.Eraser)
            {
                SetEraser();
            }
            else if (annotationType == AnnotationType.Pen)
            {
                // PointerColor.RGB takes colours as 0x00BBGGRR.
                var white = 16777215;
                var red = 255;
                var black = 0;
                // White is 16777215 = 0xFFFFFF, with all three channels full; black is 0, with all
                // channels off.
                if (penType == PenType.White)
                {
                    SetPenColor(white);
                }
                else if (penType == PenType.Red)
                {
                    SetPenColor(red);
                }
                else
                {
                    SetPenColor(black);
                }
            }
        }

        /// <summary>
        /// Sets the pen in three separately wrapped steps: pointer to Arrow, then the colour, then
        /// pointer to Pen, so the show ends in pen mode with the new colour. Each of the three
        /// steps has its own fallback warning, and focus returns to the show window last. Runs on
        /// the calling thread with no validity check.
        /// </summary>
        public void SetPenColor(int color)
        {
            ComSafeExecutor.Execute(
                action: () =>
                {
                    _slideShowWindow.View.PointerType = PpSlideShowPointerType.ppSlideShowPointerArrow;
                    return;
                },
                fallback: () =>
                {
                    LogService.LogWarning("SetPenColor: Failed to set PointerType to Arrow (COM error).");
                    return;
                },
                operationName: "PointerType=Arrow (SetPenColor)",
                pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                maxRetries: 1,
                delayMilliseconds: 200
            );
            ComSafeExecutor.Execute(
                action: () =>
                {
                    _slideShowWindow.View.PointerColor.RGB = color;
                    return;
                },
                fallback: () =>
                {
                    LogService.LogWarning("SetPenColor: Failed to set PointerColor.RGB (COM error).");
                    return;
                },
                operationName: "PointerColor.RGB (SetPenColor)",
                pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                maxRetries: 1,
                delayMilliseconds: 200
            );
            ComSafeExecutor.Execute(
                action: () =>
                {
                    _slideShowWindow.View.PointerType = PpSlideShowPointerType.ppSlideShowPointerPen;
                    return;
                },
                fallback: () =>
                {
                    LogService.LogWarning("SetPenColor: Failed to set PointerType to Pen (COM error).");
                    return;
                },
                operationName: "PointerType=Pen (SetPenColor)",
                pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                maxRetries: 1,
                delayMilliseconds: 200
            );
            FocusSlideShowWin();
        }

        private void SetHighlighter()
        {
            var sim = new InputSimulator();
            FocusSlideShowWin();
            Thread.Sleep(10);
            sim.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_I);
            ComSafeExecutor.Execute(
                action: () =>
                {
                    _slideShowWindow.View.PointerColor.RGB = 65535;
                    return;
                },
                fallback: () =>
                {
                    LogService.LogWarning("SetHighlighter: Failed to set PointerColor.RGB (COM error).");
                    return;
                },
                operationName: "PointerColor.RGB (SetHighlighter)",
                pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                maxRetries: 1,
                delayMilliseconds: 200
            );
            // Focus is set again after the COM call, as in the other setters.
            FocusSlideShowWin();
        }

        /// <summary>
        /// Two steps: hide the pointer with PointerType None, then turn on LaserPointerEnabled; the
        /// second runs even if the first falls back. Unlike the other setters, this one never moves
        /// focus to the show window.
        /// </summary>
        private void SetLaser()
        {
            ComSafeExecutor.Execute(
                action: () =>
                {
                    _slideShowWindow.View.PointerType = PpSlideShowPointerType.ppSlideShowPointerNone;
                    return;
                },
                fallback: () =>
                {
                    LogService.LogWarning("SetLaser: Failed to set PointerType to None (COM error).");
                    return;
                },
                operationName: "PointerType=None (SetLaser)",
                pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                maxRetries: 1,
                delayMilliseconds: 200
            );
            try
            {
                // View is cast to dynamic, so LaserPointerEnabled is looked up by name at run
                // time; anything thrown outside ComSafeExecutor's own handling is caught below,
                // logged at debug level, and the method ends quietly.
                ComSafeExecutor.Execute(
                    action: () =>
                    {
                        ((dynamic)_slideShowWindow.View).LaserPointerEnabled = true;
                        return;
                    },
                    fallback: () =>
                    {
                        LogService.LogWarning("SetLaser: Failed to enable LaserPointer (COM error).");
                        return;
                    },
                    operationName: "LaserPointerEnabled (SetLaser)",
                    pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                    cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                    maxRetries: 1,
                    delayMilliseconds: 200
                );
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"ERROR: {ex}");
            }
        }

        /// <summary>
        /// Queued on the slide show dispatcher like navigation. Setting Pen and then Arrow leaves
        /// the arrow pointer active, and it always passes through Pen first, whatever the current
        /// pointer type is.
        /// </summary>
        private void SetNormalCursor()
        {
            _slideShowDispatcher.BeginInvoke(new Action(() =>
            {
                FocusSlideShowWin();
                ComSafeExecutor.Execute(
                    action: () =>
                    {
                        _slideShowWindow.View.PointerType = PpSlideShowPointerType.ppSlideShowPointerPen;
                        return;
                    },
                    fallback: () =>
                    {
                        LogService.LogWarning("SetNormalCursor: Failed to set PointerType to Pen (COM error).");
                        return;
                    },
                    operationName: "PointerType=Pen (SetNormalCursor)",
                    pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                    cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                    maxRetries: 1,
                    delayMilliseconds: 200
                );
                ComSafeExecutor.Execute(
                    action: () =>
                    {
                        _slideShowWindow.View.PointerType = PpSlideShowPointerType.ppSlideShowPointerArrow;
                        return;
                    },
                    fallback: () =>
                    {
                        LogService.LogWarning("SetNormalCursor: Failed to set PointerType to Arrow (COM error).");
                        return;
                    },
                    operationName: "PointerType=Arrow (SetNormalCursor)",
                    pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                    cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                    maxRetries: 1,
                    delayMilliseconds: 200
                );
                FocusSlideShowWin();
            }));
        }

        /// <summary>
        /// Sets the eraser pointer type directly through the object model, then returns focus to
        /// the show window.
        /// </summary>
        private void SetEraser()
        {
            ComSafeExecutor.Execute(
                action: () =>
                {
                    _slideShowWindow.View.PointerType = PpSlideShowPointerType.ppSlideShowPointerEraser;
                    return;
                },
                fallback: () =>
                {
                    LogService.LogWarning("SetEraser: Failed to set PointerType to Eraser (COM error).");
                    return;
                },
                operationName: "PointerType=Eraser (SetEraser)",
                pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                maxRetries: 1,
                delayMilliseconds: 200
            );
            FocusSlideShowWin();
        }

        /// <summary>
        /// Uses the constructor's handle with the Win32 SetFocus call, which only affects windows
        /// attached to the calling thread's input queue, so its effect depends on the thread it
        /// runs on.
        /// </summary>
        public void FocusSlideShowWin()
        {
            User32.SetFocus(_slideShowWindowHwnd);
        }

        /// <summary>
        /// Focuses the show window and sends a single G key press; no PowerPoint object is touched,
        /// and nothing reports whether the key had any effect.
        /// </summary>
        public void ShowIndex()
        {
            LogService.LogDebug("ShowIndex");
            var inputSimulator = new InputSimulator();
            FocusSlideShowWin();
            inputSimulator.Keyboard.KeyPress(VirtualKeyCode.VK_G);
        }

        //Used for when new slideshow window completed enabling this service to get the full slide info from powerpoint slideshow
        internal SlideInfo GetSlideInfo()
        {
            // Reads the current slide with up to three attempts: first from the held window, then
            // from a window fetched again from PowerPoint, then again after a 200 ms sleep. If
            // none yields a slide, a SlideInfo with id 0 and empty text and notes is returned
            // instead of null.
            Slide currentSlide = null;

            try
            {
                currentSlide = ComSafeExecutor.Execute(
                    action: () => _slideShowWindow.View.Slide,
                    fallback: () =>
                    {
                        return null;
                    },
                    operationName: "View.Slide (GetSlideInfo)",
                    pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                    cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                    maxRetries: 1, // Minimal retries since ComSafeExecutor has built-in retry
                    delayMilliseconds: 200
                );

                // A null slide here means the first read fell back; recovery replaces the shared
                // window reference, which every other method of this class uses afterwards.
                if (currentSlide == null)
                {
                    LogService.LogDebug("[PPT_STATE] Initial slide access failed, attempting recovery");

                    // Try refreshing window reference if slide access fails
                    _slideShowWindow = PowerpointUtility.GetActiveSlideShowWindow();
                    // GetActiveSlideShowWindow may give null; in that case both the immediate
                    // retry and the delayed one below are skipped, since both need a window.
                    if (_slideShowWindow != null)
                    {
                        LogService.LogDebug("[PPT_STATE] Window reference refreshed, retrying slide access");

                        // Second attempt with refreshed window
                        currentSlide = ComSafeExecutor.Execute(
                            action: () => _slideShowWindow.View.Slide,
                            fallback: () => null, // null indicates still not accessible
                            operationName: "View.Slide (GetSlideInfo, recovery)",
                            pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                            cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                            maxRetries: 1,
                            delayMilliseconds: 200
                        );
                    }

                    if (currentSlide == null)
                    {
                        LogService.LogDebug("[PPT_STATE] First recovery failed, waiting 200ms for view state to stabilize");

                        // Wait briefly for PowerPoint view state to stabilize
                        Thread.Sleep(200);

                        // The 200 ms sleep blocks the calling thread; the delayed read reuses the
                        // window fetched above rather than fetching it again.
                        if (_slideShowWindow != null)
                        {
                            LogService.LogDebug("[PPT_STATE] Attempting delayed recovery after wait");
                            currentSlide = ComSafeExecutor.Execute(
                                action: () => _slideShowWindow.View.Slide,
                                fallback: () => null, // null indicates still not accessible after all attempts
                                operationName: "View.Slide (GetSlideInfo, delayed recovery)",
                                pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                                cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                                maxRetries: 1,
                                delayMilliseconds: 200
                            );
                        }
                    }

                    if (currentSlide != null)
                    {
                        LogService.LogDebug("[PPT_STATE] Slide recovery successful");
                    }
                    else
                    {
                        LogService.LogDebug("[PPT_STATE] All recovery attempts failed, slide remains null");
                    }

                    // CRITICAL: Check if slide is still null after recovery attempts
                    if (currentSlide == null)
                    {
                        // Id 0 marks the empty result; text and notes are empty strings rather
                        // than null.
                        LogService.LogWarning("Unable to recover slide view after multiple attempts");
                        var emptySlideInfo = new SlideInfo
                        {
                            CurrentSlideId = 0,
                            CurrentSlideText = string.Empty,
                            CurrentSlideNote = string.Empty
                        };
                        return emptySlideInfo;
                    }
                }
            }
            catch (COMException)
            {
                // CRITICAL: Catch outer COMException too
                _slideShowWindow = PowerpointUtility.GetActiveSlideShowWindow();
                // A COMException that escapes the block above leads to one more fetch of the
                // active window and a single read, with no delayed attempt; if the read succeeds,
                // execution continues to the text and notes extraction below.
                currentSlide = ComSafeExecutor.Execute(
                    action: () => _slideShowWindow.View.Slide,
                    fallback: () => null,
                    operationName: "View.Slide (GetSlideInfo, catch recovery)",
                    pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                    cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                    maxRetries: 1,
                    delayMilliseconds: 200
                );
                // If still null, return empty slide info
                if (currentSlide == null)
                {
                    var emptySlideInfo = new SlideInfo
                    {
                        CurrentSlideId = 0,
                        CurrentSlideText = string.Empty,
                        CurrentSlideNote = string.Empty
                    };
                    return emptySlideInfo;
                }
            }

            // Text extraction runs outside any try, so an exception from GetSlideText reaches the
            // caller.
            var slideText = Extensions.SlideExtension.GetSlideText(currentSlide);
            // Stays empty when the slide has no notes page, when the read falls back, or when the
            // catch below handles an exception.
            var notesText = "";
            try
            {
                var hasNotes = ComSafeExecutor.Execute(
                    action: () => currentSlide.HasNotesPage == Microsoft.Office.Core.MsoTriState.msoTrue,
                    fallback: () => false,
                    operationName: "HasNotesPage (GetSlideInfo)",
                    pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                    cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                    maxRetries: 1,
                    delayMilliseconds: 200
                );
                // Shapes is indexed from 1 in the PowerPoint object model, so [2] is the second
                // shape on the notes page; a failed read gives an empty string.
                if (hasNotes)
                {
                    //Only takes the notes text considerting its the only text box in note page
                    notesText = ComSafeExecutor.Execute(
                        action: () => currentSlide.NotesPage.Shapes[2].TextFrame.TextRange.Text,
                        fallback: () => string.Empty,
                        operationName: "NotesPage.Shapes[2].Text (GetSlideInfo)",
                        pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                        cpModule: Calvodor2.Logging.Model.CpModule.PowerPoint,
                        maxRetries: 1,
                        delayMilliseconds: 200
                    );
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            } //invalid attempts to extract the note page, ignore

            // SlideID is PowerPoint's own id for the slide, not its position in the show, so it
            // does not change when slides are reordered.
            var slideInfo = new SlideInfo
            {
                CurrentSlideId = currentSlide.SlideID,
                CurrentSlideText = slideText,
                CurrentSlideNote = notesText
            };
            return slideInfo;
        }
    }
}
