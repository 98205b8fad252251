/*
 * Per-presentation view model that connects PowerPoint window events and the add-in's embedded web
 * views. JSON messages from the edit-mode and tutorial web views arrive as a RootPayload with a
 * type and a string of data. WebMessageReceived dispatches each type to sign-in, settings,
 * activity, export, slide-insertion or slide-show code, and the public and internal methods post
 * payloads back to the views. Selection and slide-show events record where movable shapes sit, and
 * temporary rectangles highlight them on request. Shared state lives in the config service (the
 * persisted user, password, language and settings), in _taskPaneType and _currentSlideID, and in
 * _pptName, which keys the presentation-specific messenger registrations.
 */
using CalvoDor2.Controls.Enums;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Model;
using CalvoDor2.Controls.Navigation.Exporters;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.View;
using CalvoDor2.Controls.View.Dialog;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using CalvoDor2.Updater;
using Calvodor2.Localization;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using Calvodor2.PowerPoint.BL;
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Services;
using Calvodor2.PowerPoint.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using NextOverlays.PptTags;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using ActivityType = CalvoDor2.Core.Model.ActivityType;
using Color = System.Drawing.Color;
using System.Windows.Threading;
using Dispatcher = System.Windows.Threading.Dispatcher;
using MsoAutoShapeType = Microsoft.Office.Core.MsoAutoShapeType;
using Point = System.Drawing.Point;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;

namespace Calvodor2.PowerPoint.ViewModel
{
    /// <summary>
    /// RaisePropertyChanged is called with no argument after each sign-in or unload is handled, so
    /// bound views can re-read Name, Avatar and IsOnPro.
    /// </summary>
    public class PowerPointMain : PropertyChangedBase
    {
        /// <summary>
        /// Main edit-mode web view. Nearly every posted payload goes here, and WebMessageReceived
        /// handles what it sends back.
        /// </summary>
        private IShowWebViewService _webViewService;
        /// <summary>
        /// Separate web view for tutorials. Its messages go to
        /// TutorialWebviewService_WebMessageReceived, and ShowTutorial posts to it.
        /// </summary>
        private IShowWebViewService _tutorialWebviewService;
        /// <summary>
        /// Slide-show web view. Here it is used only to reload it in
        /// SyncDataFromHostIfNotSyncedAlready.
        /// </summary>
        private IShowWebViewService _slideShowWebviewService;
        private IMessageBoxService _messageBoxService;
        private IConfigService _configService;
        private IActivityService _activityService;
        /// <summary>
        /// Resolved with GetInstanceWithoutCaching, so this presentation gets its own task pane
        /// service rather than the container's cached instance.
        /// </summary>
        private ITaskpaneService _iTaskPaneService;
        private IInsertSlideService _insertSlideService;
        private IGenerateCsvService _generateCsvService;
        /// <summary>
        /// Presentation name. It is the messenger token for presentation-specific messages and the
        /// key in WebViewManager's "JS loaded" map. Change it only through UpdateName, so the
        /// registrations move with it.
        /// </summary>
        private string _pptName;
        /// <summary>
        /// Set to Online only when ApplicationReady arrives. Until then it holds the enum's
        /// default. SignIn reads it, and some posts forward it.
        /// </summary>
        private NetworkStatus _networkStatus;
        /// <summary>
        /// Last slide-selection count sent to the web view. SendSelectedSlidesCount compares
        /// against it so it posts only when the count changes.
        /// </summary>
        private int _selectedCount = 0;
        /// <summary>
        /// Which content the task pane shows: Activity, Draggable or Select.
        /// BroadcastActivityToTaskpane and BroadcastDraggableMessage branch on it.
        /// </summary>
        private TaskpaneType _taskPaneType;
        /// <summary>
        /// Reset to false by ClearVisible and then set from the signed-in user. It lifts the
        /// three-draggable-objects limit and is sent with every ActivityControlMessage.
        /// </summary>
        public bool IsOnPro { get; set; }
        public string Name { get; set; }
        public string Avatar { get; set; }
        /// <summary>
        /// Becomes true when the edit view reports ApplicationReady. While it stays false,
        /// SyncDataFromHostIfNotSyncedAlready reloads all three web views.
        /// </summary>
        public bool IsJavascriptLoaded { get; set; }
        /// <summary>
        /// Guard so StartExportPDF opens the export dialog only once. It is set there and cleared
        /// by CloseSnapshot, by HelpDeskVisibilityClosed, after ExportSlidesToPdf, and by most
        /// methods that open another dialog.
        /// </summary>
        public bool IsExportingPdf { get; private set; } = false;
        /// <summary>
        /// Ensures the offline path raises EditModeWebViewOnlineMessageReceivedEvent at most once,
        /// from either WebViewCoreInitialized or the offline branch of ApplicationReady.
        /// </summary>
        public bool IsOtherInstancesInitialized { get; set; } = false;
        /// <summary>
        /// Raised after an AutoSignIn payload has loaded the user and the web view has been hidden.
        /// </summary>
        public event EventHandler OnAutoSignInSuccess;
        /// <summary>
        /// Raised when the edit view first becomes ready for this presentation name, or when
        /// startup finds no internet connection.
        /// </summary>
        public event EventHandler EditModeWebViewOnlineMessageReceivedEvent;

        /// <summary>
        /// One per presentation: the edit-mode and tutorial web views start here, and the slide
        /// show web view is kept for reloading it.
        /// </summary>
        public PowerPointMain(string pptName, PptEventsWrapper pptEventsWrapper, IShowWebViewService webViewService, IShowWebViewService tutorialWebviewService, IShowWebViewService slideShowWebviewService)
        {
            LogService.LogDebug("Ctor: PowerPointMain()");
            _webViewService = webViewService;
            _tutorialWebviewService = tutorialWebviewService;
            _slideShowWebviewService = slideShowWebviewService;
            // These services are taken as cached container instances, so they are shared with
            // other code that resolves the same interfaces.
            _messageBoxService = SimpleIoc.Default.GetInstance<IMessageBoxService>();
            _configService = SimpleIoc.Default.GetInstance<IConfigService>();
            _activityService = SimpleIoc.Default.GetInstance<IActivityService>();
            _iTaskPaneService = SimpleIoc.Default.GetInstanceWithoutCaching<ITaskpaneService>();
            _insertSlideService = SimpleIoc.Default.GetInstance<IInsertSlideService>();
            _generateCsvService = SimpleIoc.Default.GetInstance<IGenerateCsvService>();
            _pptEventsWrapper = pptEventsWrapper;
            // Two-second one-shot timer. OnShowDragableObjectsMessageReceived starts it, and its
            // tick removes the highlight rectangles.
            _indicatorDispatcher = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };

            // Runs before the other subscriptions so that the name-keyed messenger handlers and
            // the log file name exist before any web view starts.
            UpdateName(pptName);
            _activityService.RegisterWebview(_webViewService);

            // Messages and core initialization of the edit view are handled here. The tutorial
            // view is wired separately by RegisterTutorialWebviewMessages.
            _webViewService.WebMessageReceived += WebMessageReceived;
            _webViewService.WebViewCoreInitialized += WebViewCoreInitialized;
            _pptEventsWrapper.WindowSelectionChange += Application_WindowSelectionChange;
            _pptEventsWrapper.SlideShowBegin += PptEventsWrapper_SlideShowBegin;
            Messenger.Default.Register<CloseHelpDeskMessage>(this, OnCloseHelpDeskMessageReceived);
            Messenger.Default.Register<UseCurrentSelectedShapeMessage>(this, OnUseCurrentSelectedShapeMessageReceived);
            Messenger.Default.Register<InsertMoveableObjectAsShapeMessage>(this, OnInsertMoveableObjectAsShapeMessageReceived);
            Messenger.Default.Register<WebView2RuntimeNotFoundMessage>(this, OnWebView2RuntimeNotFoundMessage);
            // UpdateManager's event is static-style, so each PowerPointMain adds its own handler
            // and each one forwards the downloaded version to its own web view.
            UpdateManager.OnDownloadCompleted += UpdateManager_OnDownloadCompleted;

            // Runs before the web views start, so the 60-day expiry of a cached user is applied
            // before ApplicationReady reads config.UserInfo.User.
            CheckCachedUser();

            try
            {
                // Both web views are parented to, and sized from, the current document window.
                var owner = PowerpointUtility.GetDocumentWindowHandler();
                var size = PowerpointUtility.GetDocumentWindowSize();
                // The returned value is discarded, so the constructor does not wait for this to
                // finish before the following calls run.
                _ = _webViewService.Initialize(owner, size, PptMode.Edit, pptName, "EditModeWebviewInstance");
                _webViewService.RegisterEvent();
                // Posts an empty message and hides the view. The dispatcher argument is not read
                // by InitializeWebView.
                InitializeWebView(Dispatcher.CurrentDispatcher);
                _ = _tutorialWebviewService.Initialize(owner, size, PptMode.Edit, pptName, "TutorialWebViewInstance");
                RegisterTutorialWebviewMessages();
            }
            catch (Exception ex)
            {
                // A failure is only logged. The object stays usable, with its messenger and event
                // handlers already registered.
                LogService.LogError("Failed to initialize the web views", ex, nameof(PowerPointMain), PptMode.Edit, CpModule.CpWebviewControl);
            }
        }

        /// <summary>
        /// Moves the presentation-specific messenger registrations from the old name token to the
        /// new one. For example, a presentation saved under a new name gets handlers keyed by the
        /// new name, and messages broadcast under the old name no longer reach it.
        /// </summary>
        private void UpdateName(string name)
        {
            // On the first call from the constructor _pptName is still null, so there is nothing
            // to unregister.
            if (!string.IsNullOrEmpty(_pptName))
            {
                Messenger.Default.Unregister<SignInMessage>(this, _pptName, OnSignInMessageReceived);
                Messenger.Default.Unregister<InsertActivityMessage>(this, _pptName, OnInsertActivityMessageReceived);
                Messenger.Default.Unregister<SignInOnCrashMessage>(this, _pptName, OnSignInCrashMessageReceived);
                Messenger.Default.Unregister<DraggableMetadataMessage>(this, _pptName, OnDraggableMetadataMessageReceived);
                Messenger.Default.Unregister<ShowDragableObjectsMessage>(this, _pptName, OnShowDragableObjectsMessageReceived);
            }

            _pptName = name;
            Messenger.Default.Register<SignInMessage>(this, _pptName, OnSignInMessageReceived);
            Messenger.Default.Register<InsertActivityMessage>(this, _pptName, OnInsertActivityMessageReceived);
            Messenger.Default.Register<SignInOnCrashMessage>(this, _pptName, OnSignInCrashMessageReceived);
            Messenger.Default.Register<DraggableMetadataMessage>(this, _pptName, OnDraggableMetadataMessageReceived);
            Messenger.Default.Register<ShowDragableObjectsMessage>(this, _pptName, OnShowDragableObjectsMessageReceived);
            // Log output is also routed by the presentation name.
            LogService.UpdateFileName(_pptName);
        }

        private readonly PptEventsWrapper _pptEventsWrapper;
        /// <summary>
        /// Selection type seen at the previous change. When it was a shape selection, the next
        /// change checks those shapes for movement.
        /// </summary>
        PpSelectionType _lastPpSelectionType = PpSelectionType.ppSelectionNone;
        /// <summary>
        /// Shapes selected at the previous change, passed by ref to PptShapesSelectionCache so the
        /// cache can compare positions later.
        /// </summary>
        private List<Shape> _lastShapes = null;
        /// <summary>
        /// SlideID of the slide shown in the normal view at the last selection change, or -1 when
        /// it could not be read. SlideShowBegin and the ActivityControlMessage payloads use it.
        /// </summary>
        private int _currentSlideID = -1;

        /// <summary>
        /// On each selection change, first saves the last locations of previously selected movable
        /// shapes that have moved. It then caches the newly selected shapes and remembers the
        /// current slide's ID.
        /// </summary>
        private void Application_WindowSelectionChange(Selection Sel)
        {
            try
            {
                // Only a previous shape selection has cached positions to compare against.
                if (_lastPpSelectionType == PpSelectionType.ppSelectionShapes)
                {
                    // Returns the IDs of cached shapes whose location differs from when they were
                    // saved. _lastShapes goes by ref because the cache may replace the list.
                    var locationChangedShapesIds = PptShapesSelectionCache.GetLocationChangedShapes(ref _lastShapes);
                    var lShapes = _lastShapes?.OfType<Shape>().ToList();
                    List<Shape> previouslyMovedShapes = new List<Shape>();

                    foreach (var id in locationChangedShapesIds)
                    {
                        // Shapes are matched by Shape.Id. IDs with no matching shape in the list
                        // are skipped.
                        var shape = lShapes.FirstOrDefault(c => c.Id == id);
                        if (shape != null)
                        {
                            previouslyMovedShapes.Add(shape);
                        };
                    }

                    // Called even when the list is empty.
                    MovableAssetsHelper.SaveMovablesLastLocation(previouslyMovedShapes);
                }

                if (Sel.Type == PpSelectionType.ppSelectionShapes)
                {
                    // The selection is copied into a list so the cache keeps the shapes after the
                    // selection object changes.
                    _lastShapes = Sel.ShapeRange.Cast<Shape>().ToList();
                    // Runs before SaveShapes, so the reconciled movable state is what gets cached.
                    MovableAssetsHelper.ReconcileMovableAssets();
                    PptShapesSelectionCache.SaveShapes(ref _lastShapes);
                }

                _lastPpSelectionType = Sel.Type;

                // The COM read runs with one retry after 200 ms, and -1 is the fallback when the
                // window has no view or the read fails.
                _currentSlideID = ComSafeExecutor.Execute(
                    () => ((Microsoft.Office.Interop.PowerPoint.Slide)Globals.ThisAddIn.Application.ActiveWindow.View.Slide).SlideID,
                    () => -1,
                    "ActiveWindow.View.Slide.SlideID",
                    PptMode.Unknown,
                    CpModule.UI,
                    maxRetries: 1,
                    retryDelay: 200,
                    precondition: () => Globals.ThisAddIn?.Application?.ActiveWindow?.View != null);
            }
            catch (System.Runtime.InteropServices.COMException) {

                _currentSlideID = -1;
            }
            catch (System.InvalidCastException exx)
            {
                _currentSlideID = -1;
                LogService.LogDebug(exx.ToString());
            }
            catch (Exception ex)
            {
                LogService.LogError($"Could not setup draggable objects.", ex, nameof(Application_WindowSelectionChange), PptMode.Unknown, CpModule.UI, null);
            }
        }

        /// <summary>
        /// When a slide show starts, saves the current location of every shape on the slide last
        /// selected in edit mode, found again by its stored SlideID.
        /// </summary>
        private void PptEventsWrapper_SlideShowBegin(SlideShowWindow Wn)
        {
            try
            {
                // -1 means no slide was recorded, so nothing is saved.
                if (_currentSlideID != -1)
                {
                    var lastSelectedSlide = ComSafeExecutor.Execute(
                                  () => Wn.Presentation.Slides.FindBySlideID(_currentSlideID),
                                  () => null,
                                  "PptEventsWrapper_SlideShowBegin.FindBySlideID",
                                  PptMode.Unknown,
                                  CpModule.UI,
                                  maxRetries: 1,
                                  retryDelay: 50,
                                  precondition: () => Wn?.Presentation?.Slides != null);

                    if (lastSelectedSlide != null)
                    {
                        // All shapes on that slide are passed, not only those that moved.
                        MovableAssetsHelper.SaveMovablesLastLocation(
                            lastSelectedSlide.Shapes
                                .OfType<Shape>()
                                .ToList()
                        );
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException exx)
            {
                LogService.LogDebug(exx.ToString());
            }
            catch (Exception ex)
            {
                LogService.LogError($"Could not save draggable object last locations.", ex, nameof(PptEventsWrapper_SlideShowBegin), PptMode.Unknown, CpModule.UI, null);
            }
            finally
            {
                // Runs on every outcome. It drops the shape references captured before the show,
                // so a later selection change has no cached shapes from before it.
                _lastShapes?.Clear();
                _lastShapes = null;
            }
        }

        private void OnCloseHelpDeskMessageReceived(CloseHelpDeskMessage obj)
        {
            LogService.LogDebug(nameof(OnCloseHelpDeskMessageReceived));
            HideHelp();
        }

        private void OnUseCurrentSelectedShapeMessageReceived(UseCurrentSelectedShapeMessage obj)
        {
            SendCurrentShapeAsMoveableObject();
        }

        private void OnInsertMoveableObjectAsShapeMessageReceived(InsertMoveableObjectAsShapeMessage obj)
        {
            InsertMoveableObjectAsShape(obj.Base64ImageData);
        }

        /// <summary>
        /// Adds or removes the movable tag on every shape in the current selection, then refreshes
        /// the draggable task pane. Selections that are not shapes are ignored, and the refresh is
        /// skipped for them too.
        /// </summary>
        private void OnDraggableMetadataMessageReceived(DraggableMetadataMessage obj)
        {
            var currentSelection = PowerpointUtility.GetCurrentSelection();

            if (currentSelection.Type != PpSelectionType.ppSelectionShapes) return;

            var selectedShapes = currentSelection.ShapeRange.Cast<Shape>();

            if (obj.Action == DraggableMetadataAction.Add)
            {
                LogService.LogInfo($"Enabled {selectedShapes.Count()} shape(s) to draggable object(s)", true);

                var currentSlide = PowerpointUtility.GetCurrentSlide();

                // Existing valid movable shapes on the current slide count toward the limit. The
                // count stays 0 when there is no current slide.
                int oldMovableShapeCount = 0;
                if (currentSlide != null)
                {
                    oldMovableShapeCount = currentSlide.GetValidMovableShapesCount();
                }
              
                // Without Pro, a slide may hold at most three draggable objects. Two existing plus
                // two selected gives 4 > 3, so the warning shows and nothing is tagged. One
                // existing plus two selected gives 3, so both are tagged.
                if (selectedShapes.Count() + oldMovableShapeCount > 3 && !IsOnPro)
                {
                    LogService.LogInfo($"Draggable object warning dialog pops up", true);

                    // ShowAlert returns true when the user accepts. Only then is the quota dialog
                    // toggled in the web view, with the id "quota_draggable_objects".
                    if (_messageBoxService.ShowAlert(TranslationHelper.Translate("lang_new.basic_plan_draggable_objects_warning"), AlertDialogIcon.Warning, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true))
                    {
                        var payload = new RootPayload
                        {
                            Type = PayloadStatus.ToggleDialog,
                            Data = ActivityManager.Instance.ToJson("quota_draggable_objects")
                        };

                        _webViewService.PostWebMessage(payload, isHideWebView: true);
                    }
                }
                else
                {
                    // Each selected shape is tagged separately, so a multi-shape selection becomes
                    // several draggable objects.
                    foreach (var shape in selectedShapes)
                    {
                        MovableAssetsHelper.AddToMovables(shape);
                    }

                    LogService.LogInfo($"{selectedShapes.Count()} shape(s) converted to draggable object(s)", true);
                }
            }
            else if (obj.Action == DraggableMetadataAction.Revert)
            {
                // Revert has no limit check and untags every selected shape.
                foreach (var shape in selectedShapes)
                {
                    MovableAssetsHelper.RemoveFromMovables(shape);
                }

                LogService.LogInfo($"{selectedShapes.Count()} shape(s) are reverted back from draggable object(s)", true);
            }

            // Runs after Add and Revert alike, so the task pane shows the new movable count and
            // selection flags.
            BroadcastDraggableMessage();
        }



        /// <summary>
        /// Draws a semi-transparent rectangle over every movable shape on the current slide that
        /// has no main-sequence animation. The rectangles are removed two seconds later.
        /// </summary>
        private void OnShowDragableObjectsMessageReceived(ShowDragableObjectsMessage obj)
        {
            try
            {
                var slide = PowerpointUtility.GetCurrentSlide();

                if (slide == null)
                {
                    return;
                }

                // Stopping the timer and deleting earlier rectangles first keeps repeated requests
                // from stacking highlights or cutting the new ones short.
                _indicatorDispatcher.Stop();
                DeleteAllIndicators();

                List<Shape> animatingShapes = new List<Shape>();

                // The main animation sequence is read with one retry. A null result means no shape
                // counts as animated.
                Sequence sequence = ComSafeExecutor.Execute(
                                              () => slide.TimeLine.MainSequence,
                                              () => null,
                                              "OnShowDragableObjectsMessageReceived.MainSequence",
                                              PptMode.Unknown,
                                              CpModule.Draggable,
                                              maxRetries: 1,
                                              retryDelay: 25,
                                              precondition: () => slide?.TimeLine != null);

                if (sequence != null)
                {
                    // Shapes with an entrance or any other main-sequence effect are collected so
                    // they get no indicator.
                    foreach (Effect effect in sequence)
                    {
                        animatingShapes.Add(effect.Shape);
                    }
                }

                // Shapes are read with one retry. If the read fails, the fallback is an empty
                // sequence, so no indicators are drawn.
                foreach (var shape in ComSafeExecutor.Execute(
                                              () => slide.Shapes.Cast<Shape>(),
                                              () => Enumerable.Empty<Shape>(),
                                              "OnShowDragableObjectsMessageReceived.Shapes",
                                              PptMode.Unknown,
                                              CpModule.Draggable,
                                              maxRetries: 1,
                                              retryDelay: 25,
                                              precondition: () => slide?.Shapes != null))
                {
                    if (shape.HasMovableTag() && !animatingShapes.Contains(shape))
                    {
                        AddDragableIndicator(slide, shape);
                    }
                }

                // Removing before adding keeps exactly one Tick handler, however many times
                // highlights are requested.
                _indicatorDispatcher.Tick -= _indicatorDispatcher_Tick;
                _indicatorDispatcher.Tick += _indicatorDispatcher_Tick;

                _indicatorDispatcher.Start();
            }
            catch (System.Runtime.InteropServices.COMException exx)
            {
                LogService.LogDebug(exx.ToString());
            }
            catch (Exception ex)
            {
                LogService.LogError($"Unable to highlight draggable objects on slide.", ex, nameof(OnShowDragableObjectsMessageReceived), PptMode.Unknown, CpModule.Draggable, null);
            }
        }

        /// <summary>
        /// Adds a rectangle 1.5 points larger than the shape on every side. A shape at Left 100
        /// with Width 50 gives a rectangle at Left 98.5 with Width 53. The rectangle takes the
        /// shape's rotation and is queued for DeleteAllIndicators.
        /// </summary>
        private void AddDragableIndicator(Slide slide, Shape shape)
        {
            // AddShape runs with one retry. The fallback is null, and a null result adds nothing
            // to the queue.
            Shape indicatorShape = ComSafeExecutor.Execute(
                                 () => slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, shape.Left - 1.5f, shape.Top - 1.5f, shape.Width + 3, shape.Height + 3),
                                 () => null,
                                 "AddDragableIndicator.AddShape",
                                 PptMode.Unknown,
                                 CpModule.Draggable,
                                 maxRetries: 1,
                                 retryDelay: 25,
                                 precondition: () => slide?.Shapes != null);

            if (indicatorShape != null)
            {
                indicatorShape.Line.Weight = 2;
                // ColorTranslator.ToOle converts the RGB color to the OLE color value that the
                // Office RGB property expects. The fill uses the same color.
                indicatorShape.Line.ForeColor.RGB = ColorTranslator.ToOle(Color.FromArgb(255, 120, 99));
                indicatorShape.Line.Transparency = 0.3f;
                indicatorShape.Fill.ForeColor.RGB = ColorTranslator.ToOle(Color.FromArgb(255, 120, 99));
                // The line is 30% transparent and the fill 70%, so the highlighted shape stays
                // visible underneath.
                indicatorShape.Fill.Transparency = 0.7f;
                indicatorShape.Rotation = shape.Rotation;
                _indicatorShapes.Add(indicatorShape);
            }
        }

        /// <summary>
        /// The timer acts as a one-shot: the first tick stops it, detaches the handler and removes
        /// the rectangles.
        /// </summary>
        private void _indicatorDispatcher_Tick(object sender, EventArgs e)
        {
            _indicatorDispatcher.Stop();
            _indicatorDispatcher.Tick -= _indicatorDispatcher_Tick;

            DeleteAllIndicators();
        }

        /// <summary>
        /// Empties the queue, deleting each rectangle from its slide. A rectangle that can no
        /// longer be deleted, for example one the user already removed, is skipped silently.
        /// </summary>
        private void DeleteAllIndicators()
        {
            while (_indicatorShapes.Count > 0)
            {
                _indicatorShapes.TryTake(out var indicatorShape);
                try
                {
                    indicatorShape.Delete();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Holds every indicator added since the last cleanup. The tick handler and the message
        /// handler both drain it.
        /// </summary>
        readonly BlockingCollection<Shape> _indicatorShapes = new BlockingCollection<Shape>();
        DispatcherTimer _indicatorDispatcher;

        private void OnWebView2RuntimeNotFoundMessage(WebView2RuntimeNotFoundMessage obj)
        {
            LogService.LogDebug(nameof(OnWebView2RuntimeNotFoundMessage));
            ShowWebview2RuntimeNotInstalledDialog();
        }

        /// <summary>
        /// The dialog is shown modeless, owned by the document window, so this call returns at
        /// once.
        /// </summary>
        private void ShowWebview2RuntimeNotInstalledDialog()
        {
            LogService.LogDebug(nameof(ShowWebview2RuntimeNotInstalledDialog));
            var ownerWindow = PowerpointUtility.GetDocumentWindowHandler();
            var dialog = new Webview2RuntimeMissingDialog();
            dialog.SetOwner(ownerWindow);
            dialog.Show();
        }

        private void OnSignInMessageReceived(SignInMessage obj)
        {
            SignIn();
        }

        private void OnInsertActivityMessageReceived(InsertActivityMessage obj)
        {
            // The message carries the controls-layer type, which ToCoreType converts before
            // insertion.
            InsertActivity(obj.Type.ToCoreType(), obj.IsDuringSlideShow);
        }

        /// <summary>
        /// Fires when the edit view's core is ready. If there is no internet connection and the
        /// offline notification has not yet been raised, it raises
        /// EditModeWebViewOnlineMessageReceivedEvent once.
        /// </summary>
        private void WebViewCoreInitialized()
        {
            LogService.LogDebug("WebViewCoreInitialized");

            if (!IsOtherInstancesInitialized && !Utility.IsInternetConnectionAvailable())
            {
                IsOtherInstancesInitialized = true;
                EditModeWebViewOnlineMessageReceivedEvent?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Remove-then-add, for both the C# handler and the service's own event hookup, so calling
        /// this again never leaves duplicate handlers on the tutorial view.
        /// </summary>
        public void RegisterTutorialWebviewMessages()
        {
            _tutorialWebviewService.WebMessageReceived -= TutorialWebviewService_WebMessageReceived;
            _tutorialWebviewService.UnRegisterEvent();
            _tutorialWebviewService.WebMessageReceived += TutorialWebviewService_WebMessageReceived;
            _tutorialWebviewService.RegisterEvent();
        }

        /// <summary>
        /// Hides the edit view, then reacts on the UI thread by status. SignOut closes any running
        /// session view first. KickedOut defers to KickOut. ReSignInUser signs out and starts a
        /// fresh sign-in. AccountDeleted only signs out. Any other status, such as ConnectionError,
        /// shows one connection alert.
        /// </summary>
        private void OnUserUnloadedMessageReceived(UserUnloadedMessage obj)
        {
            _webViewService.HideWebView();

            // CheckBeginInvokeOnUI runs the body at once when already on the UI thread and queues
            // it otherwise. Callers such as ReSignIn and KickOut depend on the immediate case for
            // their ordering.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (obj.Status == PayloadStatus.SignOut)
                {
                    // A running session's slide-show view is closed as a normal sign-out, not as a
                    // kick-out.
                    if (ActivityManager.Instance.IsSessionStarted) MessengerHelper.BroadcastMessage(new CloseSlideShowViewMessage() { IsKickedOut = false });
                    SignOut();
                }
                else if (obj.Status == PayloadStatus.KickedOut)
                {
                    KickOut();
                }
                else if (obj.Status == PayloadStatus.ReSignInUser)
                {
                    SignOut();
                    SignIn();
                }
                else if (obj.Status == PayloadStatus.AccountDeleted)
                {
                    SignOut();
                }
                else
                {
                    // IsDialogShowing keeps this alert to a single instance. This method sets the
                    // flag but never clears it.
                    if (!_configService.GetConfig().IsDialogShowing)
                    {
                        _configService.GetConfig().IsDialogShowing = true;
                        _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.problem_connecting_cp"), AlertDialogIcon.Error, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true);
                    }
                }

                RaisePropertyChanged();
            });
        }

        /// <summary>
        /// Parses each message from the edit view and dispatches on its type. Any exception is
        /// caught and logged at the end so it cannot escape this async void handler.
        /// </summary>
        private async void WebMessageReceived(CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                var payload = JsonConvert.DeserializeObject<RootPayload>(e.TryGetWebMessageAsString());
                bool logInfo = true;

                // Logged by type name only, so the password in its data does not reach the log.
                if (payload.Type == PayloadStatus.UpdatePassword)
                {
                    LogService.LogDebug($"Webview: {_webViewService.WebViewName}" + " ReceivedWebMessage: " + "UpdatePassword");
                    logInfo = false;
                }
                else if (payload.Type == PayloadStatus.ConsoleMessage || payload.Type == PayloadStatus.ShowToast)
                {
                    logInfo = false;
                }

                if (logInfo)
                {
                    LogService.LogDebug($"Webview: {_webViewService.WebViewName} ReceivedWebMessage: {e.TryGetWebMessageAsString()} DateTime: {DateTime.UtcNow}");
                }

                // All three sign-in types load the user from the JSON in Data. Only AutoSignIn
                // also hides the view, raises OnAutoSignInSuccess and leaves a running slide show.
                if (payload.Type == PayloadStatus.ManualSignIn || payload.Type == PayloadStatus.AutoSignIn || payload.Type == PayloadStatus.LogInSuccessfully)
                {
                    if (payload.Type == PayloadStatus.LogInSuccessfully)
                    {
                        // Only an interactive login refreshes this timestamp. CheckCachedUser
                        // drops the cached user 60 days after it.
                        _configService.GetConfig().LastManualSignIn = DateTime.Now;
                    }                    

                    await OnUserLoadedMessageReceived(new UserLoadedMessage() { IsUserLoaded = true, User = JsonConvert.DeserializeObject<User>(payload.Data) });
                    if (payload.Type == PayloadStatus.AutoSignIn)
                    {
                        _webViewService.HideWebView();
                        OnAutoSignInSuccess?.Invoke(this, new EventArgs());

                        // After an automatic sign-in during a slide show, the show is exited
                        // through its window, with one retry after 100 ms.
                        if (PresentationStatus.IsInSlideShow)
                        {
                            var window = PowerpointUtility.GetActiveSlideShowWindow();
                            if (window != null)
                            {
                                ComSafeExecutor.Execute(
                                                  () =>
                                                  {
                                                      window.View.Exit();
                                                      return true;
                                                  },
                                                  () => false,
                                                  "WebMessageReceived.ExitSlideShow",
                                                  PptMode.Unknown,
                                                  CpModule.UI,
                                                  maxRetries: 1,
                                                  retryDelay: 100,
                                                  precondition: () => window?.View != null);
                            }
                        }
                    }
                }
                else if (payload.Type == PayloadStatus.SignOut
                    || payload.Type == PayloadStatus.KickedOut
                    || payload.Type == PayloadStatus.ConnectionError
                    || payload.Type == PayloadStatus.ReSignInUser
                    || payload.Type == PayloadStatus.AccountDeleted)
                {
                    // These statuses all go through OnUserUnloadedMessageReceived, which chooses
                    // sign-out, kick-out, re-sign-in or an error alert.
                    OnUserUnloadedMessageReceived(new UserUnloadedMessage() { Status = payload.Type });
                }
                else if (payload.Type == PayloadStatus.HelpDeskVisibilityClosed)
                {
                    // Closing the help desk hides the view. If an export was in progress, the flag
                    // is cleared, because the dialog is gone.
                    _webViewService.HideWebView();
                    if (IsExportingPdf)
                    {
                        IsExportingPdf = false;
                        return;
                    }
                }
                else if (payload.Type == PayloadStatus.OpenUrlInBrowser)
                {
                    // Only absolute http, https or mailto addresses are opened. Anything else is
                    // logged and ignored.
                    try
                    {
                        if (IsBrowserUrl(payload.Data))
                        {
                            ProcessHelper.Start(payload.Data);
                        }
                        else
                        {
                            LogService.LogDebug($"Ignored request to open a non-web address: {payload.Data}");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogService.LogError($"Failed to open browser", ex, nameof(WebMessageReceived), PptMode.Unknown, CpModule.UI, new { payload.Data });
                    }
                }
                else if (payload.Type == PayloadStatus.ResizeWebViewBack)
                {
                    // Restores the view's size and mode according to whether the user's settings
                    // show the welcome screen.
                    if (_configService.GetConfig().UserInfo.WebviewSettings.IsShowWelcome)
                    {
                        _webViewService.SetWebViewSizeAndMode(PayloadStatus.ShowWelcome, NetworkStatus.Online, false);
                    }
                    else
                    {
                        _webViewService.SetWebViewSizeAndMode(PayloadStatus.HideWelcome, NetworkStatus.Online, false);
                    }
                }
                else if (payload.Type == PayloadStatus.ResizeWebViewBackToTutorial)
                {
                    _webViewService.SetWebViewSizeAndMode(PayloadStatus.ShowSavedClasses, NetworkStatus.Online, false);
                }
                else if (payload.Type == PayloadStatus.UpdateUserSettings)
                {
                    // The new settings are kept and saved only when a UserInfo already exists.
                    // Otherwise they are dropped.
                    var settings = JsonConvert.DeserializeObject<WebviewSettings>(payload.Data);
                    var config = _configService.GetConfig();

                    if (config.UserInfo != null)
                    {
                        config.UserInfo.WebviewSettings = settings;
                        _configService.SaveConfig();
                    }
                }
                else if (payload.Type == PayloadStatus.ApplicationReady)
                {
                    // The page's scripts are running, which shows the view could load its content,
                    // so the status becomes Online.
                    _networkStatus = NetworkStatus.Online;
                    IsJavascriptLoaded = true;

                    // Only the edit-mode instance performs the first host sync, and the flag on
                    // WebviewStatus keeps it to one sync until SyncDataFromHostIfNotSyncedAlready
                    // resets it.
                    if (!WebviewStatus.IsSyncedWithHost && _webViewService.WebViewName == "EditModeWebviewInstance")
                    {
                        WebviewStatus.IsSyncedWithHost = true;
                        var config = _configService.GetConfig();

                        LogService.LogDebug("check user email and password exist");

                        var user = config.UserInfo?.User;

                        // With a stored email and password but no internet connection, the saved
                        // user is loaded directly and the offline notification is raised. The
                        // return skips SyncDataFromHost and the JS-loaded bookkeeping below.
                        if (!string.IsNullOrEmpty(user?.Email) && !string.IsNullOrEmpty(user?.Password))
                        {
                            LogService.LogDebug("Check for the internet connection");
                            if (!Utility.IsInternetConnectionAvailable())
                            {
                                LogService.LogDebug("We should sign in user with saved user information and run the offline workflow");
                                LogService.LogDebug("Notify UI that user signed in with user info");

                                OnUserLoadedMessageReceived(new UserLoadedMessage() { IsUserLoaded = true, User = user });
                                IsOtherInstancesInitialized = true;
                                EditModeWebViewOnlineMessageReceivedEvent?.Invoke(this, new EventArgs());
                                return;
                            }
                        }

                        LogService.LogDebug($"SyncDataFromHost triggered by {_webViewService.WebViewName}");
                        // Online, or with no stored credentials, the host sends its startup data
                        // and lets the page do the sign-in.
                        SyncDataFromHost(config.UserInfo);
                    }

                    // The event fires only the first time this presentation name is recorded as
                    // JS-loaded. Later ApplicationReady messages just update the entry.
                    if (!WebViewManager.Instance.IsWebViewInstanceJsLoadedKeyExist(_pptName))
                    {
                        EditModeWebViewOnlineMessageReceivedEvent?.Invoke(this, new EventArgs());
                    }
                    WebViewManager.Instance.AddWebviewInstanceJsLoaded(_pptName, IsJavascriptLoaded);
                }
                else if (payload.Type == PayloadStatus.CloseActivityGracefully)
                {
                    // Data holds a ResetActivityInfo. The reset is broadcast under this
                    // presentation's name, and the view stays open only when KeepWindowOpen is
                    // true.
                    var info = JsonConvert.DeserializeObject<ResetActivityInfo>(payload.Data);
                    MessengerHelper.BroadcastMessage(new ResetActivityMessage() { ActivityId = info.ActivityId }, _pptName);

                    if (!info.KeepWindowOpen)
                    {
                        _webViewService.HideWebView();
                    }
                }
                else if (payload.Type == PayloadStatus.CloseActivityForcefully)
                {
                    // In the forceful case Data is the activity ID itself, and the view is always
                    // hidden.
                    MessengerHelper.BroadcastMessage(new ResetActivityMessage() { ActivityId = payload.Data }, _pptName);
                    _webViewService.HideWebView();
                }
                else if (payload.Type == PayloadStatus.ExportSlideAsImage)
                {
                    await SendCurrentSlideAsWhiteboard();
                }
                else if (payload.Type == PayloadStatus.InsertAsSlide)
                {
                    await InsertAsSlide(payload.Data);
                }
                else if (payload.Type == PayloadStatus.CloseSnapshot)
                {
                    IsExportingPdf = false;
                }
                else if (payload.Type == PayloadStatus.SaveAsPDF)
                {
                    // Data describes the export. ExportSlidesToPdf clears IsExportingPdf whether
                    // it succeeds or fails.
                    var exportPdfInfo = JsonConvert.DeserializeObject<ExportPdf>(payload.Data);
                    ExportSlidesToPdf(exportPdfInfo);
                }
                else if (payload.Type == PayloadStatus.BackToActivity)
                {
                    BackToActivity();
                }
                else if (payload.Type == PayloadStatus.GoToActivity)
                {
                    NavigateToActivity(payload.Data);
                }
                else if (payload.Type == PayloadStatus.GenerateCSV)
                {
                    var csvInfo = JsonConvert.DeserializeObject<CsvInfo>(payload.Data);
                    _generateCsvService.GenerateCsv(csvInfo);
                }
                else if (payload.Type == PayloadStatus.OpenAppSettings)
                {
                    // ShowSettings runs through the current thread's dispatcher rather than
                    // inline.
                    await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                    {
                        await ShowSettings();
                    });
                }
                else if (payload.Type == PayloadStatus.UpdatePassword)
                {
                    // The password is kept in config, creating UserInfo and User if needed, so it
                    // can be stored before any sign-in. SignIn(UserLoadedMessage) later copies it
                    // onto the loaded user.
                    var pass = payload.Data;

                    var config = _configService.GetConfig();

                    if (config.UserInfo == null)
                    {
                        config.UserInfo = new UserInfo() { WebviewSettings = new WebviewSettings() };
                    }

                    if (config.UserInfo.User == null)
                    {
                        config.UserInfo.User = new User();
                    }

                    config.UserInfo.User.Password = pass;

                    _configService.SaveConfig();
                }
                else if (payload.Type == PayloadStatus.ShowTutorial)
                {
                    ShowTutorial(payload.Data);
                }
                else if (payload.Type == PayloadStatus.SyncTutorialData)
                {
                    // Tutorial data from the edit view is rebroadcast, tagged as coming from the
                    // Edit instance, so other views of this presentation can sync.
                    MessengerHelper.BroadcastMessage(new SyncWebviewInstanceMessage() { Data = payload.Data, WebViewType = WebviewInstanceType.Edit }, _pptName);
                }
                else if (payload.Type == PayloadStatus.ResetActivityCache)
                {
                    // Clearing the activity cache is done by signing out and syncing again with
                    // the same user.
                    ReSignIn();
                }
                else if (payload.Type == PayloadStatus.CloseTutorialPage)
                {
                    // Closing the tutorial page in the edit view hides that view and opens the
                    // tutorial view with no video selected.
                    _webViewService.HideWebView();
                    ShowTutorial();
                }
                else if (payload.Type == PayloadStatus.ChangeLanguage)
                {
                    // Data is a culture name reduced to its two-letter code; "fr-FR" gives "fr".
                    // An unknown culture name throws and ends in the catch below. The new language
                    // is saved, and localization is refreshed only when it differs from the
                    // current one.
                    var langChanged = new System.Globalization.CultureInfo(payload.Data).TwoLetterISOLanguageName;
                    _configService.GetConfig().Language = langChanged;
                    _configService.SaveConfig();
                    if (TranslationManager.Instance.CurrentLanguage.TwoLetterISOLanguageName != langChanged)
                    {
                        MessengerHelper.BroadcastMessage(new UpdateLocalizationMessage());
                    }
                }
                else if (payload.Type == PayloadStatus.ConsoleMessage)
                {
                    LogService.LogDebug($"{_webViewService.WebViewName}: " + payload.Data);
                }
                else if (payload.Type == PayloadStatus.ShowToast)
                {
                    LogService.LogInfo(payload.Data, true);
                }
                else if (payload.Type == PayloadStatus.FinishPresentationToolLoaded)
                {
                    // Starts the slide show from a newly inserted presentation-tool slide placed
                    // after the current slide, unless Data is "skipAddingSlide", in which case it
                    // starts at slide 1. Empty or null Data inserts the slide.
                    int startingSlideIndex = 1;
                    if (!string.IsNullOrEmpty(payload.Data))
                    {
                        if (payload.Data != "skipAddingSlide")
                        {
                            startingSlideIndex = InsertPresentationToolImageAsSlide();
                        }
                    }
                    else
                    {
                        startingSlideIndex = InsertPresentationToolImageAsSlide();
                    }

                    var presentation = PptComSafe.GetActivePresentationSafe();
                    var settings = presentation != null
                        ? ComSafeExecutor.Execute(
                                              () => presentation.SlideShowSettings,
                                              () => null,
                                              "Presentation.SlideShowSettings",
                                              PptMode.Unknown,
                                              CpModule.UI,
                                              maxRetries: 1,
                                              retryDelay: 200,
                                              precondition: () => presentation != null)
                        : null;

                    // With 10 slides and slide 4 current, the tool slide is inserted at 5. Slides
                    // is then read as 11, so the show runs slides 5 to 11. If the count cannot be
                    // read, the range ends at the starting slide.
                    if (settings != null)
                    {
                        settings.RangeType = PpSlideShowRangeType.ppShowSlideRange;
                        settings.StartingSlide = startingSlideIndex;

                        int slideCount = presentation != null
                            ? ComSafeExecutor.Execute(
                                              () => presentation.Slides.Count,
                                              () => startingSlideIndex,
                                              "Presentation.Slides.Count",
                                              PptMode.Unknown,
                                              CpModule.UI,
                                              maxRetries: 1,
                                              retryDelay: 200,
                                              precondition: () => presentation != null)
                            : startingSlideIndex;

                        settings.EndingSlide = slideCount;
                        settings.Run();
                    }
                }
                else if (payload.Type == PayloadStatus.OpenExamplePowerPointFileInNewInstance)
                {
                    try
                    {
                        ProcessHelper.Start(Utility.GetExamplePptPath());
                    }
                    catch (Exception ex)
                    {
                        LogService.LogError($"Failed to Open Example powerpoint file", ex, nameof(WebMessageReceived), PptMode.Unknown, CpModule.UI, new { Path = Utility.GetExamplePptPath() });
                    }
                }
                else if (payload.Type == PayloadStatus.CheckAppUpdate)
                {
                    MessengerHelper.BroadcastMessage(new CheckForUpdateMessage());
                }
                else if (payload.Type == PayloadStatus.CloseLibraryModal)
                {
                    // Closing the library modal in the page also closes any native alert currently
                    // shown.
                    _messageBoxService.CloseAlert();
                }
                else if (payload.Type == PayloadStatus.DownloadTemplate)
                {
                    var ppt = JsonConvert.DeserializeObject<DownloadTemplate>(payload.Data);
                    // Data holds a DownloadTemplate object, and only its PptUrl is passed on.
                    await DownloadTemplate(ppt.PptUrl);
                }
                else if (payload.Type == PayloadStatus.SaveTemplate)
                {
                    UploadTemplate();
                }
            }
            catch (Exception ex)
            {
                // Malformed JSON, a null payload or a failure in any branch ends here and is
                // logged only at debug level.
                LogService.LogDebug($"Something went wrong while parsing the received webview message: {ex.Message}");
            }
        }

        /// <summary>
        /// True only for an absolute URI whose scheme is http, https or mailto. A relative path
        /// fails TryCreate, and a file URI fails the scheme check.
        /// </summary>
        private static bool IsBrowserUrl(string value)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto);
        }

        /// <summary>
        /// Signs the user out, puts the same user object back into config, and sends the startup
        /// data again so the page signs in afresh.
        /// </summary>
        private void ReSignIn()
        {
            var config = _configService.GetConfig();
            var user = config.UserInfo.User;

            // On the UI thread this runs SignOut at once, which sets User to null, so the next
            // statement must restore it before syncing.
            OnUserUnloadedMessageReceived(new UserUnloadedMessage() { Status = PayloadStatus.SignOut });

            config.UserInfo.User = user;

            SyncDataFromHost(config.UserInfo);
        }

        private void OnSignInCrashMessageReceived(SignInOnCrashMessage obj)
        {
            ReSignIn();
        }

        /// <summary>
        /// Handles the few message types the tutorial view sends. This handler has no try/catch of
        /// its own.
        /// </summary>
        private void TutorialWebviewService_WebMessageReceived(CoreWebView2WebMessageReceivedEventArgs e)
        {
            var payload = JsonConvert.DeserializeObject<RootPayload>(e.TryGetWebMessageAsString());
            bool logInfo = true;

            if (payload.Type == PayloadStatus.ConsoleMessage || payload.Type == PayloadStatus.ShowToast)
            {
                logInfo = false;
            }

            if (logInfo)
            {
                // Only console and toast messages skip this raw log line, so other tutorial
                // messages are logged in full.
                LogService.LogDebug($"Webview: {_tutorialWebviewService.WebViewName}" + " ReceivedWebMessage: " + e.TryGetWebMessageAsString());
            }

            if (payload.Type == PayloadStatus.HelpDeskVisibilityClosed)
            {
                _tutorialWebviewService.HideWebView();
            }
            else if (payload.Type == PayloadStatus.OpenUrlInBrowser)
            {
                if (IsBrowserUrl(payload.Data))
                {
                    ProcessHelper.Start(payload.Data);
                }
                else
                {
                    LogService.LogDebug($"Ignored request to open a non-web address: {payload.Data}");
                }
            }
            else if (payload.Type == PayloadStatus.SyncTutorialData)
            {
                // Like the edit view's branch, but tagged as the Tutorial instance.
                MessengerHelper.BroadcastMessage(new SyncWebviewInstanceMessage() { Data = payload.Data, WebViewType = WebviewInstanceType.Tutorial }, _pptName);
            }
            else if (payload.Type == PayloadStatus.ConsoleMessage)
            {
                LogService.LogDebug($"{_tutorialWebviewService.WebViewName}: " + payload.Data);
            }
            else if (payload.Type == PayloadStatus.ShowToast)
            {
                LogService.LogInfo(payload.Data, true);
            }
        }

        /// <summary>
        /// Applies the loaded user and then raises PropertyChanged. WebMessageReceived awaits it
        /// for the sign-in types but not on the offline ApplicationReady path.
        /// </summary>
        private async Task OnUserLoadedMessageReceived(UserLoadedMessage obj)
        {
            LogService.LogDebug(nameof(OnUserLoadedMessageReceived));
            await SignIn(obj);
            RaisePropertyChanged();
        }

        /// <summary>
        /// ClearVisible resets the signed-in and Pro state first. A loaded user then sets Name,
        /// Avatar and Pro, refreshes the ribbon, stores the user, shows the task pane as signed in
        /// and points logs at the user's email. Otherwise the avatar and log email are cleared and
        /// the panel shows signed-out.
        /// </summary>
        private async Task SignIn(UserLoadedMessage obj)
        {
            LogService.LogDebug(nameof(SignIn));

            ClearVisible();

            if (obj.IsUserLoaded)
            {
                LogService.LogDebug("Signing in and updating ribbon buttons");

                var config = _configService.GetConfig();
                // Name is the first and last name joined by one space.
                Name = obj.User.UserProfile.FirstName + " " + obj.User.UserProfile.LastName;
                // ImageHelper builds or fetches the avatar from the names and avatar URL. This is
                // the only await, so the state above is already set while it runs.
                Avatar = await ImageHelper.GetUserAvatar(obj.User.UserProfile.FirstName, obj.User.UserProfile.LastName, obj.User.UserProfile.AvatarUrl);
                PresentationStatus.IsSignedIn = true;
                IsOnPro = obj.User.IsOnPro;

                LogService.LogDebug("Broadcast Ribbon invalidate message");

                MessengerHelper.BroadcastMessage(new RibbonInValidateMessage()
                {
                    Info = new LoginInfo()
                    {
                        Name = Name,
                        Avatar = Avatar,
                        IsSignedIn = PresentationStatus.IsSignedIn,
                        IsOnPro = IsOnPro,
                        HasTried = obj.User.HasTried
                    }
                });
              
                // The incoming User replaces the stored one, but the previously stored password is
                // copied onto it so a value saved by UpdatePassword survives.
                var password = config.UserInfo.User?.Password;
                config.UserInfo.User = obj.User;
                config.UserInfo.User.Password = password;
                _configService.SaveConfig();
                _iTaskPaneService.UpdatePanel(true, false, false, false);

                LogService.UpdateEmail(obj.User.Email);
                LogService.ReConfigureLogsFolderWithUserEmail(obj.User.Email);

                // A new version found and already downloaded is announced to the freshly signed-in
                // page. A version still downloading is announced later by
                // UpdateManager_OnDownloadCompleted.
                if (UpdateManager.IsNewVersionFound)
                {
                    if (UpdateManager.NewVersionDownloaded)
                    {
                        SendVersionToWebview(UpdateManager.Version.LatestVersion);
                    }
                }
            }
            else
            {
                Avatar = null;
                LogService.UpdateEmail(null);
                ImageHelper.RemoveAvatar();
                PresentationStatus.IsSignedIn = false;
                _iTaskPaneService.UpdatePanel(false, false, false, false);
                LogService.ReSetConfiguredLogsFolder();

                MessengerHelper.BroadcastMessage(new RibbonInValidateMessage());
            }
        }

        /// <summary>
        /// Starts sign-in by posting SignUp with the device stats and web view settings, reloading
        /// the edit view. Offline without the WebView2 runtime, it shows the missing-runtime dialog
        /// instead.
        /// </summary>
        public void SignIn()
        {
            LogService.LogDebug($"SignIn called - Network: {_networkStatus}, WebView2Runtime: {_configService.GetConfig().IsWebview2RuntimeInstalled}");
            if (_networkStatus == NetworkStatus.Offline && !_configService.GetConfig().IsWebview2RuntimeInstalled)
            {
                LogService.LogError($"Cannot sign in - WebView2 runtime not installed and offline", null, nameof(SignIn), PptMode.Unknown, CpModule.UI, null);
                ShowWebview2RuntimeNotInstalledDialog();
                return;
            }

            var config = _configService.GetConfig();
            var info = config.UserInfo;

            // A first sign-in has no UserInfo yet, so an empty one with default settings is
            // attached to config.
            if (info == null)
            {
                info = new UserInfo()
                {
                    WebviewSettings = new WebviewSettings()
                };

                config.UserInfo = info;
            }

            // The device ID is generated once and kept in config for later sign-ins.
            if (string.IsNullOrEmpty(config.DeviceId))
            {
                config.DeviceId = Utility.GetUserDeviceId();

                LogService.LogDebug($"Device ID: {config.DeviceId}");
            }

            // Stats are built only when missing, so an existing set is sent as it is.
            // SyncDataFromHost, by contrast, rebuilds them each time.
            if (info.Stats == null)
            {
                info.Stats = new Stats()
                {
                    DeviceId = config.DeviceId,
                    CpVer = Utility.GetCalvoDorVersion(),
                    DotNetVer = Utility.GetDotNetVersion(),
                    OfficeVer = Utility.GetOfficeVersion(),
                    WinVer = Utility.GetWindowVersion()
                };
            }

            if (info?.Stats != null)
            {
                LogService.LogDebug($"User stats: {ActivityManager.Instance.ToJson(info.Stats)}");
            }

            // Serialized with the lower-case property names stats and webviewSettings, as given in
            // the anonymous type.
            var stats = new { stats = info.Stats, webviewSettings = info.WebviewSettings };

            var payload = new RootPayload
            {
                Type = PayloadStatus.SignUp,
                Data = JsonConvert.SerializeObject(stats)
            };

            _webViewService.PostWebMessage(payload, true, shouldReload: true);
        }

        private void ClearVisible()
        {
            PresentationStatus.IsSignedIn = false;
            IsOnPro = false;
        }

        /// <summary>
        /// Drops a cached user whose last interactive login was 60 or more days ago. 61 days clears
        /// the user and timestamp, while 59 keeps them. A user with no recorded login time is kept.
        /// No SaveConfig call follows here.
        /// </summary>
        private void CheckCachedUser()
        {
            var config = _configService.GetConfig();

            if (config.UserInfo?.User != null)
            {
                if (config.LastManualSignIn != null)
                {
                    var daysDifference = (DateTime.Now - config.LastManualSignIn.Value).TotalDays;
                    if (daysDifference >= 60)
                    {
                        config.UserInfo.User = null;
                        config.LastManualSignIn = null;
                    }
                }
            }

            // A not-loaded UserLoadedMessage is broadcast in every case, including when a cached
            // user remains.
            MessengerHelper.BroadcastMessage(new UserLoadedMessage() { IsUserLoaded = false, User = null });
        }

        /// <summary>
        /// Handles the account being signed in elsewhere. During a session it closes the slide-show
        /// view as kicked out, signs out and tells the page the token expired. Otherwise it signs
        /// out but keeps the user so that, if the alert is accepted, the same user can sync again.
        /// </summary>
        private void KickOut()
        {
            LogService.LogDebug(nameof(KickOut));

            if (ActivityManager.Instance.IsSessionStarted)
            {
                MessengerHelper.BroadcastMessage(new CloseSlideShowViewMessage() { IsKickedOut = true });
                SignOut();

                _webViewService.PostWebMessage(new RootPayload { Type = PayloadStatus.JwtExpired });
                return;
            }

            var config = _configService.GetConfig();
            var user = config.UserInfo.User;

            OnUserUnloadedMessageReceived(new UserUnloadedMessage() { Status = PayloadStatus.SignOut });

            // Accepting restores the user and resends startup data. Declining tells the page the
            // token has expired.
            if (_messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.logged_in_other_device"), AlertDialogIcon.Stop, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true))
            {
                config.UserInfo.User = user;

                SyncDataFromHost(config.UserInfo);
            }
            else
            {
                _webViewService.PostWebMessage(new RootPayload { Type = PayloadStatus.JwtExpired });
            }
        }

        /// <summary>
        /// Hides the view, waits 100 ms, then posts AppSettings with a reload and the current
        /// network status.
        /// </summary>
        public async Task ShowProfile()
        {
            LogService.LogDebug(nameof(ShowProfile));
            _webViewService.HideWebView();
            IsExportingPdf = false;
            await Task.Delay(100);
            _webViewService.PostWebMessage(new RootPayload { Type = PayloadStatus.AppSettings }, true, shouldReload: true, networkStatus: _networkStatus);
        }

        public void Upgrade()
        {
            LogService.LogDebug(nameof(Upgrade));
            IsExportingPdf = false;
            // A null Data opens the generic upgrade dialog, whereas ShowTrialWindow passes a
            // specific id.
            _webViewService.PostWebMessage(new RootPayload { Type = PayloadStatus.ToggleDialog, Data = null }, true);
        }

        internal void ShowTrialWindow(string id)
        {
            LogService.LogDebug($"{nameof(ShowTrialWindow)}: {id}");
            var payload = new RootPayload
            {
                Type = PayloadStatus.ToggleDialog,
                Data = ActivityManager.Instance.ToJson(id)
            };

            _webViewService.PostWebMessage(payload, true);
        }

        /// <summary>
        /// Same as ShowProfile, but without forcing a reload or passing the network status.
        /// </summary>
        public async Task ShowSettings()
        {
            LogService.LogDebug(nameof(ShowSettings));
            _webViewService.HideWebView();
            IsExportingPdf = false;
            var rootPayload = new RootPayload { Type = PayloadStatus.AppSettings };
            await Task.Delay(100);
            _webViewService.PostWebMessage(rootPayload, true);
        }

        /// <summary>
        /// During a slide show the leaderboard request is broadcast to the show's own view.
        /// Otherwise it is posted to the edit view with default middle arguments and the final flag
        /// set.
        /// </summary>
        public void LeaderBoard()
        {
            LogService.LogDebug(nameof(LeaderBoard));
            if (PresentationStatus.IsInSlideShow)
                MessengerHelper.BroadcastMessage(new LeaderboardMessage());
            else
                _webViewService.PostWebMessage(new RootPayload { Type = PayloadStatus.LeaderboardUpdate }, true, default, default, true);
        }

        public async Task ShowAbout()
        {
            LogService.LogDebug(nameof(ShowAbout));
            _webViewService.HideWebView();
            await Task.Delay(100);
            _webViewService.PostWebMessage(new RootPayload { Type = PayloadStatus.ToggleAbout }, true, shouldReload: true, networkStatus: _networkStatus);
        }

        /// <summary>
        /// Clears the stored activity IDs on every slide's activity button after two info checks
        /// and a confirmation. The first check is that any slide has an activity button, the second
        /// that any button has an activity ID.
        /// </summary>
        public void DeleteAllResponses()
        {
            LogService.LogDebug(nameof(DeleteAllResponses));
            var presentation = PptComSafe.GetActivePresentationSafe();
            // slides is a deferred sequence over the COM collection, so each Any and the final
            // loop walk the slides again. If reading fails, it is empty and the first alert shows.
            var slides = presentation != null
                ? ComSafeExecutor.Execute(
                                  () => presentation.Slides.Cast<Slide>(),
                                  () => Enumerable.Empty<Slide>(),
                                  "Presentation.Slides (DeleteAllResponses)",
                                  PptMode.Unknown,
                                  CpModule.UI,
                                  maxRetries: 1,
                                  retryDelay: 200,
                                  precondition: () => presentation != null)
                : Enumerable.Empty<Slide>();

            bool hasActivityButton = slides.Any(t => t.GetActivityButton() != null);

            if (!hasActivityButton)
            {
                _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.delete_all_responses_no_activity_btn"), AlertDialogIcon.Info, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true);
                return;
            }

            if (hasActivityButton)
            {
                if (!slides.Any(t => !string.IsNullOrEmpty(t.GetActivityButton()?.GetActivity()?.ActivityBase.ActivityId)))
                {
                    _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.delete_all_responses_no_activity_response"), AlertDialogIcon.Info, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true);
                    return;
                }
            }

            if (_messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.delete_all_responses_confirmation"), AlertDialogIcon.Stop, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true))
            {

                foreach (var t in slides)
                {
                    var shape = t.GetActivityButton();
                    if (shape != null)
                    {
                        // Hidden activity buttons are made visible again before their activity is
                        // cleared.
                        shape.Visible = MsoTriState.msoCTrue;

                        var activity = shape.GetActivity();
                        if (activity != null)
                        {
                            // Both the activity's own ID and its ActivityBase ID are cleared, and
                            // UpdateActivity writes the change back to the shape on slide t.
                            activity.ActivityId = null;
                            activity.ActivityBase.ActivityId = null;
                            _activityService.UpdateActivity(activity, t, true, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every shape tagged as an annotation and every whiteboard slide after one
        /// confirmation. If there are neither, it shows an info alert instead.
        /// </summary>
        public void DeleteAllAnnotationsAndWhiteboards()
        {
            LogService.LogDebug("DeleteAllAnnotations");
            var presentation = PptComSafe.GetActivePresentationSafe();
            var slides = presentation != null
                ? ComSafeExecutor.Execute(
                                  () => presentation.Slides.Cast<Slide>(),
                                  () => Enumerable.Empty<Slide>(),
                                  "Presentation.Slides (DeleteAllAnnotationsAndWhiteboards)",
                                  PptMode.Unknown,
                                  CpModule.UI,
                                  maxRetries: 1,
                                  retryDelay: 200,
                                  precondition: () => presentation != null)
                : Enumerable.Empty<Slide>();

            bool hasAnnotations = slides.Any(t => t.Shapes.Cast<Shape>().Any(c => c.HasAnnotationsTag()));
            bool hasWhiteboards = slides.Any(t => t.IsWhiteboardSlide());

            if (!hasAnnotations && !hasWhiteboards)
            {
                _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.delete_all_annotations_no_annotation_wb"), AlertDialogIcon.Info, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true);
                return;
            }

            if (_messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.delete_all_annotations_wb_confirmation"), AlertDialogIcon.Stop, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true))
            {
                // Slides are visited from last to first, so deleting a whiteboard slide never
                // shifts the index of a slide not yet visited. Count and ElementAt re-read the
                // deferred sequence each time.
                for (int i = slides.Count() - 1; i >= 0; i--)
                {
                    var slide = slides.ElementAt(i);

                    int shapeCount = ComSafeExecutor.Execute(
                                                      () => slide.Shapes.Count,
                                                      () => 0,
                                                      "DeleteAllAnnotationsAndWhiteboards.GetShapeCount",
                                                      PptMode.Unknown,
                                                      CpModule.UI,
                                                      maxRetries: 1,
                                                      retryDelay: 25,
                                                      precondition: () => slide?.Shapes != null);

                    // Shapes are 1-based and visited from the end. With 5 shapes, deleting shape 3
                    // only renumbers shapes 4 and 5, which have already been checked.
                    for (int j = shapeCount; j > 0; j--)
                    {
                        // Each shape is read with one retry. The precondition skips indexes that
                        // no longer exist, and the fallback is null.
                        var shape = ComSafeExecutor.Execute(
                                                      () => slide.Shapes[j],
                                                      () => null,
                                                      $"DeleteAllAnnotationsAndWhiteboards.GetShape[{j}]",
                                                      PptMode.Unknown,
                                                      CpModule.UI,
                                                      maxRetries: 1,
                                                      retryDelay: 25,
                                                      precondition: () => slide?.Shapes != null && j > 0 && j <= slide.Shapes.Count);
                        if (shape != null && shape.HasAnnotationsTag())
                        {
                            shape.Delete();
                        }
                    }

                    // Annotation shapes are removed before their slide is checked, so a whiteboard
                    // slide is deleted after its annotations.
                    if (slide.IsWhiteboardSlide())
                    {
                        slide.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Moves every movable shape back to its last saved location after a confirmation. It stops
        /// with an info alert when no shape is movable, or when no movable shape can be reset.
        /// </summary>
        public void ResetMovableObjects()
        {
            LogService.LogDebug(nameof(ResetMovableObjects));
            var presentation = PptComSafe.GetActivePresentationSafe();
            var slides = presentation != null
                ? ComSafeExecutor.Execute(
                                  () => presentation.Slides.Cast<Slide>(),
                                  () => Enumerable.Empty<Slide>(),
                                  "Presentation.Slides (ResetMovableObjects)",
                                  PptMode.Unknown,
                                  CpModule.UI,
                                  maxRetries: 1,
                                  retryDelay: 200,
                                  precondition: () => presentation != null)
                : Enumerable.Empty<Slide>();

            if (!slides.Any(t => t.Shapes.Cast<Shape>().Any(c => c.HasMovableTag())))
            {
                _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.reset_movable_objects_no_draggable_object"), AlertDialogIcon.Info, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true);
                return;
            }

            if (!slides.Any(t => t.Shapes.Cast<Shape>().Any(c => c.CanMovableReset())))
            {
                _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.reset_movable_objects_resets"), AlertDialogIcon.Info, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true);
                return;
            }

            if (_messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.reset_movable_objects_confirmation"), AlertDialogIcon.Stop, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true))
            {
                // The helper works from the locations saved on selection changes and at slide-show
                // start.
                MovableAssetsHelper.ResetMovablesToLastLocation();
            }
        }

        internal void ShowSavedClasses()
        {
            LogService.LogDebug(nameof(ShowSavedClasses));
            IsExportingPdf = false;
            var rootPayload = new RootPayload { Type = PayloadStatus.ShowSavedClasses };
            _webViewService.PostWebMessage(rootPayload, true, shouldReload: false);
        }

        /// <summary>
        /// Posts to the tutorial view. An empty or null video ID sends null Data, which opens the
        /// tutorial without a specific video. Failures are only logged.
        /// </summary>
        internal void ShowTutorial(string videoId = null)
        {
            try
            {
                LogService.LogDebug($"ShowTutorial: {videoId}");
                IsExportingPdf = false;
                var rootPayload = new RootPayload { Type = PayloadStatus.ShowTutorial, Data = string.IsNullOrEmpty(videoId) ? null : ActivityManager.Instance.ToJson(videoId) };
                _tutorialWebviewService.PostWebMessage(rootPayload, true, shouldReload: false);
            }
            catch (Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            }
        }

        internal void ShowWhiteboardBackground()
        {
            IsExportingPdf = false;
            LogService.LogDebug(nameof(ShowWhiteboardBackground));
            var rootPayload = new RootPayload { Type = PayloadStatus.ShowWhiteboardBackground };
            _webViewService.PostWebMessage(rootPayload, true, shouldReload: false);
        }

        /// <summary>
        /// Clears the stored user and last-login time and saves the config. The panel is set to
        /// signed-out and the ribbon refreshed. UserInfo itself, with its web view settings, is
        /// kept.
        /// </summary>
        public void SignOut()
        {
            ClearVisible();
            var config = _configService.GetConfig();
            config.UserInfo.User = null;
            config.LastManualSignIn = null;
            _configService.SaveConfig();
            _iTaskPaneService.UpdatePanel(false, false, false, false);

            MessengerHelper.BroadcastMessage(new RibbonInValidateMessage());
        }

        /// <summary>
        /// Posts an empty message without showing the view, then hides it.
        /// </summary>
        public void InitializeWebView(Dispatcher currentDispatcher, bool showWebViewWindow = true)
        {
            LogService.LogDebug(nameof(InitializeWebView));
            _webViewService.PostWebMessage("", false);
            _webViewService.HideWebView();
        }

        /// <summary>
        /// Sends the page its startup data: user info (including any stored User), fresh stats and
        /// the saved language. A null argument is replaced with an empty UserInfo that is also
        /// stored in config. A non-null argument is not written back to config here.
        /// </summary>
        public void SyncDataFromHost(UserInfo userInfo)
        {
            LogService.LogDebug(nameof(SyncDataFromHost));
            var config = _configService.GetConfig();

            if (userInfo == null)
            {
                userInfo = new UserInfo()
                {
                    WebviewSettings = new WebviewSettings()
                };

                config.UserInfo = userInfo;
            }

            if (string.IsNullOrEmpty(config.DeviceId))
            {
                config.DeviceId = Utility.GetUserDeviceId();

                LogService.LogDebug($"Device ID: {config.DeviceId}");
            }

            // Stats are rebuilt on each sync, so version numbers reflect the current installation.
            userInfo.Stats = new Stats()
            {
                DeviceId = config.DeviceId,
                CpVer = Utility.GetCalvoDorVersion(),
                DotNetVer = Utility.GetDotNetVersion(),
                OfficeVer = Utility.GetOfficeVersion(),
                WinVer = Utility.GetWindowVersion()
            };

            if (userInfo?.Stats != null)
            {
                LogService.LogDebug($"User stats: {ActivityManager.Instance.ToJson(userInfo.Stats)}");
            }

            userInfo.Language = _configService.GetConfig().Language;

            var payload = new RootPayload
            {
                Type = PayloadStatus.SyncStartupData,
                Data = ActivityManager.Instance.ToJson(userInfo)
            };

            _webViewService.PostWebMessage(payload, isHideWebView: false);
        }

        /// <summary>
        /// Inserts an activity button. During a slide show this is delegated at once. Otherwise the
        /// active window must be in the normal view. Inserting may show the first-activity prompt,
        /// onboarding or the activity task pane.
        /// </summary>
        internal void InsertActivity(ActivityType type, bool isDuringSlideShow = false)
        {
            LogService.LogDebug($"InsertActivity: {type}");

            if (isDuringSlideShow)
            {
                _activityService.InsertActivity(type, isDuringSlideShow);
                return;
            }

            // If the view type cannot be read, the fallback is ppViewNormal, so insertion
            // proceeds.
            if (ComSafeExecutor.Execute(
                            () => Globals.ThisAddIn.Application.ActiveWindow.ViewType,
                            () => PpViewType.ppViewNormal,
                            "ActiveWindow.ViewType",
                            PptMode.Unknown,
                            CpModule.UI,
                            maxRetries: 1,
                            retryDelay: 200,
                            precondition: () => Globals.ThisAddIn?.Application?.ActiveWindow != null) == Microsoft.Office.Interop.PowerPoint.PpViewType.ppViewNormal)
            {
                // The service reports whether a button was inserted and whether the task pane
                // should open.
                var (isActivityInserted, isShowTaskPane) = _activityService.InsertActivity(type, isDuringSlideShow);

                if (isActivityInserted)
                {
                    // With the null-conditional chain, a missing UserInfo or User yields null, and
                    // null == false is false. The prompt is posted only for an existing user whose
                    // AddedFirstActivityButton has no value.
                    if (_configService.GetConfig().UserInfo?.User?.AddedFirstActivityButton.HasValue == false)
                    {
                        var rootPayload = new RootPayload { Type = PayloadStatus.FeatureClicked };
                        _webViewService.PostWebMessage(postData: rootPayload);
                    }
                }

                // Onboarding is shown only when the task pane is not being opened.
                if (isActivityInserted && !isShowTaskPane)
                {
                    ShowOnBoarding(type);
                }

                if (isShowTaskPane)
                {
                    LogService.LogInfo($"Opened taskpane for {type}", true);
                    // The task pane type is set before broadcasting, because
                    // BroadcastActivityToTaskpane only sends while the type is not Draggable.
                    SetTaskpaneToActivityType();
                    BroadcastActivityToTaskpane(Activity.GetActivity(type), true);
                    ShowTaskPane(true, PresentationStatus.IsSignedIn);
                }
            }
            else
            {
                _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.insert_activity_index_mode"), AlertDialogIcon.Error, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true);
            }
        }

        /// <summary>
        /// For each of the eight listed activity types, posts that type's onboarding once the user
        /// has not yet completed it. Other types, and a missing user, show nothing.
        /// </summary>
        private void ShowOnBoarding(ActivityType type)
        {
            var user = _configService.GetConfig().UserInfo?.User;
            if (user == null) return;

            switch (type)
            {
                case ActivityType.MultipleChoice:
                    if (!user.McOnboarded)
                    {
                        ShowOnBoardingForQuiz("multiple_choice");
                    }
                    break;
                case ActivityType.ShortAnswer:
                    if (!user.SaOnboarded)
                    {
                        ShowOnBoardingForQuiz("short_answer");
                    }
                    break;
                case ActivityType.WordCloud:
                    if (!user.WcOnboarded)
                    {
                        ShowOnBoardingForQuiz("word_cloud");
                    }
                    break;
                case ActivityType.SlideDrawing:
                    if (!user.SdOnboarded)
                    {
                        ShowOnBoardingForQuiz("slide_drawing");
                    }
                    break;
                case ActivityType.ImageUpload:
                    if (!user.IuOnboarded)
                    {
                        ShowOnBoardingForQuiz("image_upload");
                    }
                    break;
                case ActivityType.AudioRecord:
                    if (!user.ArOnboarded)
                    {
                        ShowOnBoardingForQuiz("audio_record");
                    }
                    break;
                case ActivityType.VideoUpload:
                    if (!user.VuOnboarded)
                    {
                        ShowOnBoardingForQuiz("video_upload");
                    }
                    break;
                case ActivityType.FillBlanks:
                    if (!user.FbOnboarded)
                    {
                        ShowOnBoardingForQuiz("fill_blanks");
                    }
                    break;
            }
        }

        private void ShowOnBoardingForQuiz(string message)
        {
            LogService.LogDebug(nameof(ShowOnBoardingForQuiz) + ": " + message);
            IsExportingPdf = false;
            var rootPayload = new RootPayload { Type = PayloadStatus.ShowOnBoardingForQuiz, Data = ActivityManager.Instance.ToJson(message) };
            _webViewService.PostWebMessage(rootPayload, true, shouldReload: false);
        }

        /// <summary>
        /// Uses the same quiz-onboarding payload type, with "draggable_objects" as its data.
        /// </summary>
        private void ShowOnBoardingForDraggable()
        {
            LogService.LogDebug("ShowOnBoardingFoDraggable");
            IsExportingPdf = false;
            var rootPayload = new RootPayload { Type = PayloadStatus.ShowOnBoardingForQuiz, Data = ActivityManager.Instance.ToJson("draggable_objects") };
            _webViewService.PostWebMessage(rootPayload, true, shouldReload: false);
        }

        internal void ShowHelp()
        {
            LogService.LogDebug(nameof(ShowHelp));
            // The second flag distinguishes the help view from the activity view that ShowTaskPane
            // requests.
            _iTaskPaneService.UpdatePanel(PresentationStatus.IsSignedIn, true, false, false);
            _iTaskPaneService.ShowTaskPane(true);
        }

        private void HideHelp()
        {
            LogService.LogDebug(nameof(HideHelp));
            _iTaskPaneService.UpdatePanel(PresentationStatus.IsSignedIn, false, false, false);
            _iTaskPaneService.ShowTaskPane(false);
        }

        /// <summary>
        /// Renders the current slide at the master's width and height, then posts it as base64 so
        /// the page can insert it as a whiteboard.
        /// </summary>
        private async Task SendCurrentSlideAsWhiteboard()
        {
            LogService.LogDebug(nameof(SendCurrentSlideAsWhiteboard));
            int index = PowerpointUtility.GetCurrentSlideIdx();
            if (index > -1)
            {
                var presentation = PptComSafe.GetActivePresentationSafe();
                // Slides are 1-based, so the precondition rejects index 0 even though the outer
                // check lets it through.
                var slide = presentation != null
                    ? ComSafeExecutor.Execute(
                                      () => presentation.Slides[index],
                                      () => null,
                                      $"Presentation.Slides[{index}] (SendCurrentSlideAsWhiteboard)",
                                      PptMode.Unknown,
                                      CpModule.UI,
                                      maxRetries: 1,
                                      retryDelay: 200,
                                      precondition: () => presentation != null && index > 0)
                    : null;

                if (slide != null)
                {
                    var image = await StepExporter.SaveSlideImage(slide, slide.Master.Width, slide.Master.Height, true);
                    var imgData = ImageHelper.ConvertImageToBase64String(image);
                    var rootPayload = new RootPayload
                    {
                        Type = PayloadStatus.InsertSlideAsWhiteboard,
                        Data = ActivityManager.Instance.ToJson(imgData)
                    };
                    _webViewService.PostWebMessage(rootPayload, isHideWebView: false);
                }
            }
        }

        /// <summary>
        /// Posts the first selected shape as a base64 image so the page can use it as a movable
        /// object. An empty string is posted when nothing is selected, or when the only selected
        /// shape is one of the two activity-button names.
        /// </summary>
        private void SendCurrentShapeAsMoveableObject()
        {
            LogService.LogDebug(nameof(SendCurrentShapeAsMoveableObject));
            Selection selection = ComSafeExecutor.Execute(
                                  () => Globals.ThisAddIn.Application.ActiveWindow.Selection,
                                  () => null,
                                  "ActiveWindow.Selection",
                                  PptMode.Unknown,
                                  CpModule.UI,
                                  maxRetries: 1,
                                  retryDelay: 200,
                                  precondition: () => Globals.ThisAddIn?.Application?.ActiveWindow != null);
            var base64Img = "";

            bool shouldRunOperation = true;

            if (selection == null)
            {
                shouldRunOperation = false;
            }
            else if (selection.Type == PpSelectionType.ppSelectionNone)
            {
                shouldRunOperation = false;
            }
            else if (selection.Type == PpSelectionType.ppSelectionShapes && selection.ShapeRange.Count == 1)
            {
                if (selection.ShapeRange.Name == "btnFendelixActivityCp2" || selection.ShapeRange.Name == "btnFendelixActivity")
                {
                    shouldRunOperation = false;
                }
            }

            if (shouldRunOperation)
            {
                // Only the first shape of the range is rendered, even when several are selected.
                base64Img = ImageHelper.ConvertImageToBase64String(StepExporter.SaveShapeImageExport(
                                  ComSafeExecutor.Execute(
                                      () => selection.ShapeRange[1],
                                      () => null,
                                      "SendCurrentShapeAsMoveableObject.GetShape",
                                      PptMode.Unknown,
                                      CpModule.UI,
                                      maxRetries: 1,
                                      retryDelay: 25,
                                      precondition: () => selection?.ShapeRange != null && selection.ShapeRange.Count > 0)));
            }

            var rootPayload = new RootPayload
            {
                Type = PayloadStatus.ReceiveMoveableObjectFromPTPPT,
                Data = ActivityManager.Instance.ToJson(base64Img)
            };

            // Posted in every case, so the page always gets an answer, possibly an empty image.
            _webViewService.PostWebMessage(rootPayload);
        }

        /// <summary>
        /// Opens the export dialog only if no export is in progress. The flag stays set until the
        /// dialog closes or the export finishes.
        /// </summary>
        internal void StartExportPDF()
        {
            LogService.LogDebug($"StartExportPDF: {IsExportingPdf}");
            if (!IsExportingPdf)
            {
                IsExportingPdf = true;
                SendOpenExportPdf();
            }
        }

        internal void UploadTemplate()
        {
            var service = SimpleIoc.Default.GetInstance<ILibraryTemplateService>();

            try
            {
                service.UploadTemplate(_webViewService);
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to Upload template.", ex, nameof(UploadTemplate), PptMode.Unknown, CpModule.UI, null);
                _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.pdf_export_failed"), AlertDialogIcon.Error, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true);
            }
        }

        /// <summary>
        /// Failures are logged, and the alert is shown through CheckBeginInvokeOnUI so it runs on
        /// the UI thread.
        /// </summary>
        private async Task DownloadTemplate(string url)
        {
            var service = SimpleIoc.Default.GetInstance<ILibraryTemplateService>();

            try
            {
                await service.DownloadTemplate(url);
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to download template.", ex, nameof(DownloadTemplate), PptMode.Unknown, CpModule.UI, null);
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _messageBoxService.ShowAlert(TranslationHelper.Translate("Failed to download template"), AlertDialogIcon.Error, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true);
                });
            }
        }

        /// <summary>
        /// Records the current slide-selection count as the baseline for SendSelectedSlidesCount.
        /// The count is sent as a JSON string along with the open-export request.
        /// </summary>
        public void SendOpenExportPdf()
        {
            LogService.LogDebug(nameof(SendOpenExportPdf));
            var selectionCount = PowerpointUtility.GetSelectSlidesCount();

            _selectedCount = selectionCount;

            var rootPayload = new RootPayload
            {
                Type = PayloadStatus.OpenExportPdf,
                Data = ActivityManager.Instance.ToJson(selectionCount.ToString())
            };

            _webViewService.PostWebMessage(rootPayload, true, shouldReload: true, networkStatus: _networkStatus);
        }

        /// <summary>
        /// Posts the count only when it changed. From a stored 3, a new count of 5 is posted and
        /// stored, and a second 5 posts nothing.
        /// </summary>
        public void SendSelectedSlidesCount()
        {
            var selectionCount = PowerpointUtility.GetSelectSlidesCount();

            if (selectionCount != _selectedCount)
            {
                _selectedCount = selectionCount;
                var rootPayload = new RootPayload
                {
                    Type = PayloadStatus.UpdateSelectedCountText,
                    Data = ActivityManager.Instance.ToJson(selectionCount.ToString())
                };
                _webViewService.PostWebMessage(rootPayload);
            }
        }

        /// <summary>
        /// Inserts the presentation-tool image as a slide after the current one and returns that
        /// position. The position is returned even when the presentation or view is unavailable and
        /// nothing was inserted.
        /// </summary>
        private int InsertPresentationToolImageAsSlide()
        {
            LogService.LogDebug(nameof(InsertPresentationToolImageAsSlide));
            var index = PowerpointUtility.GetCurrentSlideIdx() + 1;
            var presentation = PptComSafe.GetActivePresentationSafe();
            var view = ComSafeExecutor.Execute(
                                  () => Globals.ThisAddIn.Application.ActiveWindow.View,
                                  () => null,
                                  "ActiveWindow.View (InsertPresentationToolImageAsSlide)",
                                  PptMode.Unknown,
                                  CpModule.UI,
                                  maxRetries: 1,
                                  retryDelay: 200,
                                  precondition: () => Globals.ThisAddIn?.Application?.ActiveWindow != null);

            if (presentation != null && view != null)
            {
                _insertSlideService.InsertSlide(presentation, index, view, Utility.GetPresentationToolImagePath());
            }

            return index;
        }

        /// <summary>
        /// Inserts an activity snapshot as a new slide after the current one. With a cropper, the
        /// web view is saved to a temporary image and cropped, and insertion happens only if the
        /// image exists. Without one, insertion uses an empty path. The temporary file is then
        /// removed.
        /// </summary>
        private async Task InsertAsSlide(string data)
        {
            LogService.LogDebug(nameof(InsertAsSlide));
            var index = PowerpointUtility.GetCurrentSlideIdx() + 1;
            var presentation = PptComSafe.GetActivePresentationSafe();
            var view = ComSafeExecutor.Execute(
                                  () => Globals.ThisAddIn.Application.ActiveWindow.View,
                                  () => null,
                                  "ActiveWindow.View (InsertAsSlide)",
                                  PptMode.Unknown,
                                  CpModule.UI,
                                  maxRetries: 1,
                                  retryDelay: 200,
                                  precondition: () => Globals.ThisAddIn?.Application?.ActiveWindow != null);

            LogService.LogDebug($"Inserting slide started: {DateTime.UtcNow}");

            var slideInfo = JsonConvert.DeserializeObject<InsertActivityAsSlideInfo>(data);

            // A missing activity type becomes Unknown before the service sees it.
            if (slideInfo.ActivityType is null)
            {
                slideInfo.ActivityType = ActivityType.Unknown;
            }

            var path = "";

            if (slideInfo.SnapshotCropper != null)
            {
                path = Utility.GetInsertSlideImagePath();

                await _webViewService.SaveAsImage(path);

                if (File.Exists(path))
                {
                    ImageHelper.CropBitmap(path, slideInfo.SnapshotCropper);
                }
            }

            if (presentation != null && view != null)
            {
                if (slideInfo.SnapshotCropper != null)
                {
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        _insertSlideService.InsertSlide(slideInfo, presentation, index, view, path);
                    }
                }
                else
                {
                    _insertSlideService.InsertSlide(slideInfo, presentation, index, view, path);
                }
            }

            try
            {
                // With no cropper the path is empty, and File.Exists returns false for it, so
                // nothing is deleted. A failed delete is only logged.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            }

            LogService.LogDebug($"Inserting slide ended: {DateTime.UtcNow}");
        }

        private void InsertMoveableObjectAsShape(string base64EncodedImage)
        {
            LogService.LogDebug(nameof(InsertMoveableObjectAsShape));
            MovableAssetsHelper.InsertAsset(base64EncodedImage);
        }

        /// <summary>
        /// Reads the quiz summary of the active presentation with one retry and posts it for
        /// display. It stops quietly when there is no presentation or no summary.
        /// </summary>
        internal void ShowQuizSummary()
        {
            LogService.LogDebug(nameof(ShowQuizSummary));
            IsExportingPdf = false;
            var presentation = PptComSafe.GetActivePresentationSafe();
            if (presentation == null)
            {
                LogService.LogDebug(nameof(ShowQuizSummary) + ": No active presentation available, quitting operation");
                return;
            }

            var summary = ComSafeExecutor.Execute(
                              () => presentation.GetQuizSummary(),
                              () => null,
                              "Presentation.GetQuizSummary",
                              PptMode.Unknown,
                              CpModule.UI,
                              maxRetries: 1,
                              retryDelay: 200,
                              precondition: () => presentation != null);

            if (summary == null)
            {
                LogService.LogDebug(nameof(ShowQuizSummary) + ": Failed to get quiz summary, quitting operation");
                return;
            }

            var payloadData = ActivityManager.Instance.ToJson(summary);

            var rootPayload = new RootPayload
            {
                Type = PayloadStatus.ShowActivitiesResults,
                Data = payloadData
            };

            _webViewService.PostWebMessage(rootPayload, true, shouldReload: false);
        }

        /// <summary>
        /// Sends the activity on the current slide's button to the page for display. Index 0 is
        /// rejected by the precondition, as in SendCurrentSlideAsWhiteboard.
        /// </summary>
        private void BackToActivity()
        {
            LogService.LogDebug(nameof(BackToActivity));
            var slideIndex = PowerpointUtility.GetCurrentSlideIdx();
            if (slideIndex > -1)
            {
                LogService.LogDebug($"{nameof(BackToActivity)}, Slide Index: {slideIndex}");

                var presentation = PptComSafe.GetActivePresentationSafe();

                var slide = presentation != null
                    ? ComSafeExecutor.Execute(
                                      () => presentation.Slides[slideIndex],
                                      () => null,
                                      $"Presentation.Slides[{slideIndex}] (BackToActivity)",
                                      PptMode.Unknown,
                                      CpModule.UI,
                                      maxRetries: 1,
                                      retryDelay: 200,
                                      precondition: () => presentation != null && slideIndex > 0)
                    : null;

                if (slide != null)
                {
                    var activity = slide.GetActivityButton().GetActivity();
                    if (activity != null)
                    {
                        var payloadData = ActivityManager.Instance.ToJson(activity);

                        var rootPayload = new RootPayload
                        {
                            Type = PayloadStatus.DisplayActivityInfo,
                            Data = payloadData
                        };

                        _webViewService.PostWebMessage(rootPayload, isHideWebView: false);
                    }
                }
            }
        }

        /// <summary>
        /// Announces a finished update download to this presentation's edit view.
        /// </summary>
        internal void UpdateManager_OnDownloadCompleted(object sender, string version)
        {
            LogService.LogDebug(nameof(UpdateManager_OnDownloadCompleted));
            SendVersionToWebview(version);
        }

        private void SendVersionToWebview(string version)
        {
            LogService.LogDebug(nameof(SendVersionToWebview) + ": " + version);
            var rootPayload = new RootPayload
            {
                Type = PayloadStatus.SendAppUpdateDetail,
                Data = ActivityManager.Instance.ToJson(new { Version = version })
            };

            _webViewService.PostWebMessage(rootPayload);
        }

        /// <summary>
        /// Jumps the document window to the slide holding the given activity. An index of -1 means
        /// the activity was not found, and nothing happens.
        /// </summary>
        private void NavigateToActivity(string activityId)
        {
            var presentation = PptComSafe.GetActivePresentationSafe();
            if (presentation != null)
            {
                var idx = presentation.GetActivitySlideIndex(activityId);

                if (idx > -1)
                {
                    var view = ComSafeExecutor.Execute(
                                  () => Globals.ThisAddIn.Application.ActiveWindow.View,
                                  () => null,
                                  "ActiveWindow.View (NavigateToActivity)",
                                  PptMode.Unknown,
                                  CpModule.UI,
                                  maxRetries: 1,
                                  retryDelay: 200,
                                  precondition: () => Globals.ThisAddIn?.Application?.ActiveWindow != null);

                    if (view != null)
                    {
                        view.GotoSlide(idx);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the export through the container's IExportPdfService. A failure is logged and shown
        /// as an alert, and the in-progress flag is cleared in both cases.
        /// </summary>
        private void ExportSlidesToPdf(ExportPdf exportPdf)
        {
            var exportPdfService = SimpleIoc.Default.GetInstance<IExportPdfService>();

            try
            {
                exportPdfService.ExportPdf(exportPdf, _webViewService);
            }
            catch (Exception ex)
            {
                LogService.LogError("Unable to export slides to pdf.", ex, nameof(ExportSlidesToPdf), PptMode.Unknown, CpModule.UI, null);
                _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.pdf_export_failed"), AlertDialogIcon.Error, PowerpointUtility.GetDocumentWindowHandler(), isShowdialog: true);
            }
            IsExportingPdf = false;
        }

        internal void ShowTaskPane(bool show, bool isSignedIn)
        {
            // The last flag selects the activity content, as opposed to the help view used by
            // ShowHelp.
            _iTaskPaneService.UpdatePanel(isSignedIn, false, false, true);
            _iTaskPaneService.ShowTaskPane(show);
        }

        /// <summary>
        /// Only for a signed-in user, the pane is shown exactly when the help desk is visible, and
        /// hidden otherwise.
        /// </summary>
        internal void ShowTaskPaneInIndexMode(bool isSignedIn)
        {
            if (isSignedIn)
            {
                _iTaskPaneService.ShowTaskPane(_iTaskPaneService.IsHelpDeskIsVisible());
            }
        }

        internal void AddPanelIfNeeded(bool isSignedIn, string token)
        {
            _iTaskPaneService.AddPanel(_webViewService, _tutorialWebviewService, isSignedIn, token);
        }

        internal void ClearEmbeddedBrowserStorage()
        {
            var rootPayload = new RootPayload
            {
                Type = PayloadStatus.ClearEmbeddedBrowserStorage
            };

            _webViewService.PostWebMessage(rootPayload);
        }

        /// <summary>
        /// Keeps the task pane in step with the selection. A selected activity button switches to
        /// Activity unless the pane is in Draggable mode. Losing the activity in Activity mode
        /// sends an empty activity and falls back to Select. In any other mode the draggable view
        /// is refreshed, which sends only in Draggable mode.
        /// </summary>
        internal void BroadcastActivityToTaskpane(Activity activity, bool isActivityButtonSelected = false)
        {
            if (activity != null)
            {
                if (isActivityButtonSelected && _taskPaneType != TaskpaneType.Draggable)
                {
                    _taskPaneType = TaskpaneType.Activity;
                    MessengerHelper.BroadcastMessage(new ActivityControlMessage() { Type = activity.ActivityType, Activity = activity, IsPro = IsOnPro, CurrentSlideId = _currentSlideID }, _pptName);
                }
            }
            else
            {
                if (_taskPaneType == TaskpaneType.Activity)
                {
                    MessengerHelper.BroadcastMessage(new ActivityControlMessage() { Type = ActivityType.Unknown, IsPro = IsOnPro, CurrentSlideId = _currentSlideID }, _pptName);
                    _taskPaneType = TaskpaneType.Select;
                }
                else
                {
                    BroadcastDraggableMessage();
                }
            }
        }

        internal void SetTaskpaneToActivityType()
        {
            _taskPaneType = TaskpaneType.Activity;
        }

        internal TaskpaneType GetTaskpaneCurrentActivityType()
        {
            return _taskPaneType;
        }

        /// <summary>
        /// Switches the pane to draggable mode and sends its state. It shows draggable onboarding
        /// only when the user's flag is explicitly false; a missing user or flag shows none.
        /// </summary>
        internal void ShowDraggableTaskpane()
        {
            _taskPaneType = TaskpaneType.Draggable;
            BroadcastDraggableMessage();

            if (_configService.GetConfig().UserInfo?.User?.IsDraggableObjectsOnboarded == false)
            {
                ShowOnBoardingForDraggable();
            }

            ShowTaskPane(true, PresentationStatus.IsSignedIn);
        }

        /// <summary>
        /// In draggable mode only, sends the slide's valid movable count and flags for the current
        /// selection. The flags tell whether a non-button shape is selected, whether every selected
        /// shape is movable, and whether every selected shape is animated.
        /// </summary>
        public void BroadcastDraggableMessage()
        {
            if (_taskPaneType == TaskpaneType.Draggable)
            {
                var currentSlide = PowerpointUtility.GetCurrentSlide();

                bool isShapeSelected = false, isTextSelected = false,
                    isShapeHasMetaData = false, isHasAnimation = false;

                int movableCount = 0;

                // With no current slide, every flag stays false and the count stays 0.
                if (currentSlide != null)
                {
                    movableCount = currentSlide.GetValidMovableShapesCount();

                    var selectionType = PowerpointUtility.GetCurrentSelection().Type;

                    isShapeSelected = selectionType == PpSelectionType.ppSelectionShapes;
                    isTextSelected = selectionType == PpSelectionType.ppSelectionText;
                }

                if (isShapeSelected || isTextSelected)
                {
                    List<Shape> animatingShapes = new List<Shape>();
                    Sequence sequence = ComSafeExecutor.Execute(
                                                      () => currentSlide.TimeLine.MainSequence,
                                                      () => null,
                                                      "BroadcastDraggableMessage.MainSequence",
                                                      PptMode.Unknown,
                                                      CpModule.UI,
                                                      maxRetries: 1,
                                                      retryDelay: 25,
                                                      precondition: () => currentSlide?.TimeLine != null);

                    if (sequence != null)
                    {
                        foreach (Effect effect in sequence)
                        {
                            animatingShapes.Add(effect.Shape);
                        }

                    }

                    var currentSelection = PowerpointUtility.GetCurrentSelection();

                    // For a selection of a tagged picture and an untagged rectangle,
                    // isShapeSelected is true but isShapeHasMetaData is false, because not every
                    // shape is movable.
                    if (isShapeSelected)
                    {
                        // is not default shape
                        isShapeSelected = currentSelection.ShapeRange.Cast<Shape>().Any(t => t.Name != "btnFendelixActivityCp2" && t.Name != "btnFendelixActivity");

                        // all are movable
                        isShapeHasMetaData = !currentSelection.ShapeRange.Cast<Shape>().Any(t => !t.HasMovableTag());


                        // all are animating
                        isHasAnimation = !currentSelection.ShapeRange.Cast<Shape>().Any(t => !animatingShapes.Contains(t));
                    }
                    else if (isTextSelected)
                    {
                        // For selected text, the flags describe the shape holding the text.
                        var shapeParent = GetTextRangeParentShape(currentSelection.TextRange);

                        if (shapeParent != null)
                        {
                            // Text inside a grouped shape is judged by its group, since the group
                            // carries the tag and animation.
                            if (shapeParent.Child == MsoTriState.msoTrue)
                            {
                                shapeParent = shapeParent.ParentGroup;
                            }

                            if (shapeParent != null)
                            {
                                isShapeHasMetaData = shapeParent.HasMovableTag();
                                isHasAnimation = animatingShapes.Contains(shapeParent);
                            }
                        }
                    }
                }

                MessengerHelper.BroadcastMessage(new ActivityControlMessage() { Type = ActivityType.Unknown, IsDraggable = true, IsPro = IsOnPro, DraggableMetadata = new DraggableObjectInfo() { DraggableObjectCount = movableCount, IsShapeSelected = isShapeSelected, IsShapeHasMetadata = isShapeHasMetaData, IsShapeHasAnimation = isHasAnimation } }, _pptName);
            }
        }

        /// <summary>
        /// Walks the COM Parent chain from the text range until an object that is a Shape appears,
        /// returning null if the chain ends first. dynamic is used because Parent is typed as
        /// object.
        /// </summary>
        private Shape GetTextRangeParentShape(TextRange range)
        {
            dynamic parent = range;
            Shape shape = null;

            while (shape == null && parent != null)
            {
                shape = parent as Shape;
                parent = parent.Parent;
            }
            return shape;
        }

        /// <summary>
        /// Like ShowSettings, this hides the view and waits 100 ms before posting.
        /// </summary>
        internal async Task ShowReferFriend()
        {
            LogService.LogDebug("ShowReferAFriend");
            _webViewService.HideWebView();
            IsExportingPdf = false;
            var rootPayload = new RootPayload { Type = PayloadStatus.ReferAFriend };
            await Task.Delay(100);
            _webViewService.PostWebMessage(rootPayload, true);
        }

        /// <summary>
        /// If the edit view never reported ApplicationReady, this clears the host-sync flag so the
        /// next ApplicationReady syncs again, and reloads all three web views.
        /// </summary>
        internal void SyncDataFromHostIfNotSyncedAlready()
        {
            LogService.LogDebug(nameof(SyncDataFromHostIfNotSyncedAlready));
            if (!IsJavascriptLoaded)
            {
                WebviewStatus.IsSyncedWithHost = false;
                _webViewService.ReloadPresenter();
                _slideShowWebviewService.ReloadPresenter();
                _tutorialWebviewService.ReloadPresenter();
            }
        }

        /// <summary>
        /// The WebViewManager key is renamed first, while _pptName still holds the old name.
        /// UpdateName then moves the messenger registrations, and the task pane token follows.
        /// </summary>
        internal void UpdatePptName(string fullName)
        {
            WebViewManager.Instance.UpdateWebViewInstanceJsLoadedKey(_pptName, fullName);
            UpdateName(fullName);
            _iTaskPaneService.UpdateToken(fullName);
        }

        /// <summary>
        /// Unlike the three openers below, this posts with the second argument true.
        /// </summary>
        internal void ShowLibrary()
        {
            IsExportingPdf = false;
            LogService.LogDebug(nameof(ShowLibrary));
            var rootPayload = new RootPayload { Type = PayloadStatus.ToggleTemplateLibrary };
            _webViewService.PostWebMessage(rootPayload, true, shouldReload: false);
        }

        internal void OpenSubscriptionPage()
        {
            IsExportingPdf = false;
            LogService.LogDebug(nameof(ShowLibrary));
            var rootPayload = new RootPayload { Type = PayloadStatus.OpenSubscriptionPage };
            _webViewService.PostWebMessage(rootPayload, false, shouldReload: false);
        }

        internal void OpenReports()
        {
            IsExportingPdf = false;
            LogService.LogDebug(nameof(OpenReports));
            var rootPayload = new RootPayload { Type = PayloadStatus.OpenReports };
            _webViewService.PostWebMessage(rootPayload, false, shouldReload: false);
        }

        internal void OpenProfile()
        {
            IsExportingPdf = false;
            LogService.LogDebug(nameof(OpenProfile));
            var rootPayload = new RootPayload { Type = PayloadStatus.OpenProfile };
            _webViewService.PostWebMessage(rootPayload, false, shouldReload: false);
        }

        internal void LogOut()
        {
            IsExportingPdf = false;
            LogService.LogDebug(nameof(LogOut));
            var rootPayload = new RootPayload { Type = PayloadStatus.LogOut };
            _webViewService.PostWebMessage(rootPayload, false, shouldReload: false);
        }
    }
}
