/*
 * View model behind the slide-show toolbar. It turns button presses into calls on injected
 * services: the ink overlay state service for cursor and drawing tools, the PowerPoint state
 * service for navigation and ending the show, and the activities, timer and web view services for
 * panels. Initial flags come from the windowed argument and from the config service, which is
 * resolved from the MvvmLight container. Two callbacks, settable only within this assembly, let
 * the view resize or hide the toolbar; ChangeToolbarHeight must be set before ShowLabels is
 * assigned. LoadedCommand must run after the view loads to subscribe to Q&A count messages and
 * apply stored settings, and EndSlideShowCommand removes that subscription.
 */
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Model;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using Calvodor2.Logging;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Services;
using Calvodor2.PowerPoint.Services.Activities;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.Services;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace Calvodor2.PowerPoint.ViewModel
{
    /// <summary>
    /// Derives from MvvmLight's ViewModelBase, whose RaisePropertyChanged every bound property
    /// setter below uses to notify the view.
    /// </summary>
    public class ToolbarViewModel : ViewModelBase
    {
        /// <summary>
        /// Receives the toolbar height as a fraction: 0.121 when labels are shown and 0.12 when
        /// they are hidden. ShowLabels invokes it without a null check, so it must be assigned
        /// before LoadedCommand or ToggleLabelsCommand runs.
        /// </summary>
        public Action<double> ChangeToolbarHeight { get; internal set; }
        /// <summary>
        /// Receives the new toolbar visibility. It is invoked with a null check from the
        /// ShowToolbar setter and from LoadedCommand, but directly from ExecuteHideToolbarCommand.
        /// </summary>
        public Action<bool> OnHideToolbarEvent { get; internal set; }

        private readonly InkOverlayStateService _inkOverlayStateService;
        private readonly IShowWebViewService _showWebViewService;
        private readonly ActivitiesWebViewService _activitiesWebViewService;
        private readonly TimerWebViewService _timerWebViewService;
        private readonly PptStateService _pptStateService;
        private readonly IConfigService _configService;

        /// <summary>
        /// Parent window handle. It stays zero until SetParent is called and is passed to the
        /// embedded browser when that opens.
        /// </summary>
        private nint _handle;
        /// <summary>
        /// Star-sized defaults, so the secondary and primary rows split the available height 47 to
        /// 45 until a binding sets other values.
        /// </summary>
        private GridLength _secondaryRowHeight = new GridLength(47, GridUnitType.Star);
        private GridLength _primaryRowHeight = new GridLength(45, GridUnitType.Star);
        private bool _showToolbar;
        private bool _isSlideShowFullMode;
        private bool _isFendelixEmailOrLocalHost;
        private bool _isAiQuizOn;
        private bool _canShowQnA;
        private bool _isQnaIconDotted;
        private bool _isInkOverlayDisabled;
        private ToolBarShape _selectedShape;
        private bool _showLabels;

        public ToolbarViewModel(
            PptStateService pptStateService,
            IShowWebViewService showWebViewService,
            ActivitiesWebViewService activitiesWebViewService,
            TimerWebViewService timerWebViewService,
            InkOverlayStateService inkOverlayStateService,
            bool isWindowed)
        {
            _activitiesWebViewService = activitiesWebViewService;
            _showWebViewService = showWebViewService;
            _timerWebViewService = timerWebViewService;
            _inkOverlayStateService = inkOverlayStateService;
            _pptStateService = pptStateService;
            _configService = SimpleIoc.Default.GetInstance<IConfigService>();

            CPLogoCommand = new RelayCommand(ExecuteCPLogoCommand);
            NextSlideCommand = new RelayCommand(ExecuteNextSlideCommand);
            PreviousSlideCommand = new RelayCommand(ExecutePreviousSlideCommand);
            ShowToolbarCommand = new RelayCommand(ExecuteShowToolbarCommand);
            HideToolbarCommand = new RelayCommand(ExecuteHideToolbarCommand);
            LeaderBoardCommand = new RelayCommand(ExecuteLeaderBoardCommand);
            QuickPollCommand = new RelayCommand(ExecuteQuickPollCommand);
            PickNameCommand = new RelayCommand(ExecutePickNameCommand);
            WhiteboardCommand = new RelayCommand(ExecuteWhiteboardCommand);
            TimerCommand = new RelayCommand(ExecuteTimerCommand);
            EndSlideShowCommand = new RelayCommand(ExecuteEndSlideShowCommand);
            IndexCommand = new RelayCommand(ExecuteIndexCommand);
            EmbeddedBrowserCommand = new RelayCommand(ExecuteEmbeddedBrowserCommand);
            PenAttributesChangedCommand = new RelayCommand<PenAttributesEventArgs>(ExecutePenAttributesChangedCommand);
            HighlighterAttributesChangedCommand = new RelayCommand<HighlighterAttributesEventArgs>(ExecuteHighlighterAttributesChangedCommand);
            TextAttributesChangedCommand = new RelayCommand<TextAttributesEventArgs>(ExecuteTextAttributesChangedCommand);
            CursorArrowCommand = new RelayCommand(ExecuteCursorArrowCommand);
            CursorLaserCommand = new RelayCommand(ExecuteCursorLaserCommand);
            EraserCommand = new RelayCommand(ExecuteEraserCommand);
            EraserAttributesChangedCommand = new RelayCommand<EraserAttributesEventArgs>(ExecuteEraserAttributesChangedCommand);
            ShapeAttributesChangedCommand = new RelayCommand<ShapeAttributesEventArgs>(ExecuteShapeAttributesChangedCommand);
            MovableAssetCommand = new RelayCommand(ExecuteMovableAssetCommand);
            AiQuizCommand = new RelayCommand(ExecuteAiQuizCommand);
            ToggleDebugModeCommand = new RelayCommand(ExecuteToggleDebugModeCommand);
            LoadedCommand = new RelayCommand(ExecuteLoadedCommand);
            ToggleLabelsCommand = new RelayCommand(ExecuteToggleLabelsCommand);
            QnACommand = new RelayCommand(ExecuteQnACommand);
            // Full mode is the inverse of the windowed flag, so a windowed slide show gives false.
            IsSlideShowFullMode = !isWindowed;
            // Computed once here. Later changes to the config are not picked up by this instance.
            IsFendelixEmailOrLocalHost = ConfigUtils.IsFendelixEmailOrLocalHost();
            // The null-conditional chain falls back to false when UserInfo or User is missing.
            // GetConfig is called again for each setting below.
            IsAiQuizOn = _configService.GetConfig().UserInfo?.User?.IsAiQuizOn ?? false;
            // At this point OnHideToolbarEvent cannot have been assigned yet, so the null-checked
            // invoke in the setter does nothing. LoadedCommand re-sends the visibility later.
            ShowToolbar = true;
            CanShowQna = _configService.GetConfig().UserInfo?.User?.ShowQnaOnToolbar ?? false;
            // Only exposed for binding here. No code in this class reads it to block the ink
            // tools.
            IsInkOverlayDisabled = _configService.GetConfig().UserInfo?.WebviewSettings?.DisableInkOverlay ?? false;
        }

        public bool ShowToolbar
        {
            get => _showToolbar;
            // There is no equality check, so every assignment invokes OnHideToolbarEvent and
            // raises PropertyChanged, even when the value is unchanged.
            set
            {
                _showToolbar = value;
                OnHideToolbarEvent?.Invoke(value);
                RaisePropertyChanged(() => ShowToolbar);
            }
        }

        public bool IsSlideShowFullMode
        {
            get => _isSlideShowFullMode;
            set
            {
                _isSlideShowFullMode = value;
                RaisePropertyChanged(() => IsSlideShowFullMode);
            }
        }

        public bool IsFendelixEmailOrLocalHost
        {
            get => _isFendelixEmailOrLocalHost;
            set
            {
                _isFendelixEmailOrLocalHost = value;
                RaisePropertyChanged(() => IsFendelixEmailOrLocalHost);
            }
        }

        public bool IsAiQuizOn
        {
            get => _isAiQuizOn;
            set
            {
                _isAiQuizOn = value;
                RaisePropertyChanged(() => IsAiQuizOn);
            }
        }

        public bool CanShowQna
        {
            get => _canShowQnA;
            set
            {
                _canShowQnA = value;
                RaisePropertyChanged(() => CanShowQna);
            }
        }

        /// <summary>
        /// Written only by OnUpdateQnAMessageReceived, and only while CanShowQna is true. Otherwise
        /// it keeps its default of false.
        /// </summary>
        public bool IsQnaIconDotted
        {
            get => _isQnaIconDotted;
            set
            {
                _isQnaIconDotted = value;
                RaisePropertyChanged(() => IsQnaIconDotted);
            }
        }

        public bool IsInkOverlayDisabled
        {
            get => _isInkOverlayDisabled;
            set
            {
                _isInkOverlayDisabled = value;
                RaisePropertyChanged(() => IsInkOverlayDisabled);
            }
        }

        public GridLength SecondaryRowHeight
        {
            get => _secondaryRowHeight;
            set
            {
                _secondaryRowHeight = value;
                RaisePropertyChanged(() => SecondaryRowHeight);
            }
        }

        public GridLength PrimaryRowHeight
        {
            get => _primaryRowHeight;
            set
            {
                _primaryRowHeight = value;
                RaisePropertyChanged(() => PrimaryRowHeight);
            }
        }

        public ToolBarShape SelectedShape
        {
            get => _selectedShape;
            set
            {
                _selectedShape = value;
                RaisePropertyChanged(() => SelectedShape);

            }
        }

        public bool ShowLabels
        {
            get => _showLabels;
            // The height callback runs before the field is updated and before change notification,
            // so a callback that reads ShowLabels still sees the old value. If ChangeToolbarHeight
            // is null, this line throws and the field is left unchanged.
            set
            {
                // Add some space
                double toolbarHeight = value ? 0.121 : 0.12;

                ChangeToolbarHeight(toolbarHeight);

                _showLabels = value;
                RaisePropertyChanged(() => ShowLabels);
            }
        }

        ///<summary>
        /// Handles click event for the CP logo button
        ///</summary>
        public RelayCommand CPLogoCommand { get; private set; }
        public void ExecuteCPLogoCommand()
        {
            LogService.LogInfo("[S] Clicked \"My Class\" toolbar button");
            // Sends a RefreshClassView payload to the internal web view. Nothing in the toolbar
            // state changes.
            _showWebViewService.PostWebMessage(new RootPayload() { Type = PayloadStatus.RefreshClassView }, isInternalUrl: true);
        }

        ///<summary>
        /// Handles click event for the show/hide labels button
        ///</summary>
        public RelayCommand ToggleLabelsCommand { get; private set; }
        public void ExecuteToggleLabelsCommand()
        {
            LogService.LogInfo("[S] Clicked \"My Class\" toolbar button");
            // Flips the value through the property rather than the field, so the height callback
            // fires and the view is notified.
            ShowLabels = !ShowLabels;
        }

        ///<summary>
        /// Loads data into the viewmodel
        ///</summary>
        public RelayCommand LoadedCommand { get; private set; }
        public void ExecuteLoadedCommand()
        {
            // The handler is unregistered before it is registered, so a repeated Loaded event does
            // not add a second subscription. The presentation name is used as the token, so only
            // messages sent with that token reach this instance.
            Messenger.Default.Unregister<UpdateQnAMessage>(this, _activitiesWebViewService.PptName, OnUpdateQnAMessageReceived);
            Messenger.Default.Register<UpdateQnAMessage>(this, _activitiesWebViewService.PptName, OnUpdateQnAMessageReceived);
            // Applies the count already stored in the config right away, so the Q&A dot is correct
            // before any new message arrives.
            OnUpdateQnAMessageReceived(new UpdateQnAMessage() { Count = _configService.GetConfig().QnACount });
            // Loading always resets the ink overlay to the arrow cursor.
            _inkOverlayStateService.SetCursorArrow();

            // Assigning through the property calls ChangeToolbarHeight. When the setting is
            // missing, labels stay off and the height becomes 0.12.
            ShowLabels = _configService.GetConfig().UserInfo?.WebviewSettings?.ShowSlideShowToolbarLabels ?? false;

            // Re-sends the current visibility, because the assignment in the constructor ran
            // before the callback could be set.
            OnHideToolbarEvent?.Invoke(ShowToolbar);
        }

        ///<summary>
        /// Handles click event for the hide toolbar button
        ///</summary>
        public RelayCommand HideToolbarCommand { get; private set; }
        public void ExecuteHideToolbarCommand()
        {
            // Toggles visibility. The setter has already invoked OnHideToolbarEvent before the
            // direct call on the next line.
            ShowToolbar = !ShowToolbar;
            OnHideToolbarEvent(ShowToolbar);
            // Only when the toolbar has just been hidden, focus is handed back to the PowerPoint
            // window.
            if (!ShowToolbar) _inkOverlayStateService.SetPptWindowFocus();
        }

        /// <summary>
        /// Next Slide Command
        /// </summary>
        public RelayCommand NextSlideCommand { get; private set; }
        public void ExecuteNextSlideCommand()
        {
            _pptStateService.NavigateToNextSlide();
        }

        /// <summary>
        /// Previous Slide Command
        /// </summary>
        public RelayCommand PreviousSlideCommand { get; private set; }
        public void ExecutePreviousSlideCommand()
        {
            _pptStateService.NavigateToPreviousSlide();
        }

        ///<summary>
        /// Handles click event for the cursor arrow button
        ///</summary>
        public RelayCommand CursorArrowCommand { get; private set; }
        public void ExecuteCursorArrowCommand()
        {
            _inkOverlayStateService.SetCursorArrow();
        }

        ///<summary>
        /// Handles click event for the cursor laser button
        ///</summary>
        public RelayCommand CursorLaserCommand { get; private set; }
        public void ExecuteCursorLaserCommand()
        {
            LogService.LogInfo("[S] Clicked \"Laser\" toolbar button");
            _inkOverlayStateService.SetCursorLaser();
        }

        ///<summary>
        /// Handles click event for the cursor Text button
        ///</summary>
        public RelayCommand<TextAttributesEventArgs> TextAttributesChangedCommand { get; private set; }
        public void ExecuteTextAttributesChangedCommand(TextAttributesEventArgs attrs)
        {
            LogService.LogInfo("[S] Clicked \"Text\" toolbar button");
            _inkOverlayStateService.SetCursorText(attrs.Color, attrs.BgColor);
        }

        ///<summary>
        /// Handles click event for the cursor eraser button
        ///</summary>
        public RelayCommand EraserCommand { get; private set; }
        public void ExecuteEraserCommand()
        {
            LogService.LogInfo("[S] Clicked \"Eraser\" toolbar button");
            // Plain click uses fixed eraser defaults: not erase-by-point, and thickness 1. The
            // attributes command below passes the user's choices instead.
            _inkOverlayStateService.SetCursorEraser(false, 1);
        }

        ///<summary>
        /// Handles press event for the cursor eraser button
        ///</summary>
        public RelayCommand<EraserAttributesEventArgs> EraserAttributesChangedCommand { get; private set; }
        public void ExecuteEraserAttributesChangedCommand(EraserAttributesEventArgs args)
        {
            _inkOverlayStateService.SetCursorEraser(args.IsEraseByPoint, args.Thickness);
        }

        ///<summary>
        /// Handles click event for the cursor shape button
        ///</summary>
        public RelayCommand<ShapeAttributesEventArgs> ShapeAttributesChangedCommand { get; private set; }
        public void ExecuteShapeAttributesChangedCommand(ShapeAttributesEventArgs args)
        {
            LogService.LogInfo($"[S] Clicked \"Shape\" toolbar button, Shape Type: {args.Shape}");
            string type;
            bool fill = args.IsFilled;
            // Maps the toolbar enum to the string the overlay expects. For example, Ellipse with
            // IsFilled true gives ("ellipse", true). Any unlisted value falls back to an unfilled
            // rectangle, ("rect", false), whatever IsFilled says.
            switch (args.Shape)
            {
                case ToolBarShape.Rectangle:
                    type = "rect";
                    break;

                case ToolBarShape.Ellipse:
                    type = "ellipse";
                    break;

                case ToolBarShape.Trianlge:
                    type = "triangle";
                    break;

                case ToolBarShape.Line:
                    type = "line";
                    break;

                case ToolBarShape.Arrow:
                    type = "arrow";
                    break;

                default:
                    type = "rect";
                    fill = false;
                    break;
            }
            _inkOverlayStateService.SetCursorShape(args.Color, type, fill);
        }

        ///<summary>
        /// Handles click event for the ink tools "Pen" and "Highlighter" buttons
        ///</summary>
        public RelayCommand<PenAttributesEventArgs> PenAttributesChangedCommand { get; private set; }
        public void ExecutePenAttributesChangedCommand(PenAttributesEventArgs attributes)
        {
            LogService.LogInfo("[S] Clicked \"Pen\" toolbar button");

            // A non-positive thickness is replaced by 1.0. For example, 0 becomes 1.0, while 3.5
            // passes through unchanged.
            var thickness = attributes.Thickness > 0 ? attributes.Thickness : 1.0;

            _inkOverlayStateService.SetNextOverlayPen(attributes.Color, thickness);
        }

        public RelayCommand<HighlighterAttributesEventArgs> HighlighterAttributesChangedCommand { get; private set; }
        public void ExecuteHighlighterAttributesChangedCommand(HighlighterAttributesEventArgs attributes)
        {
            LogService.LogInfo("[S] Clicked \"Highlighter\" toolbar button");
            // The same guard applies to the highlighter height. For example, -2 becomes 1.0.
            var height = attributes.Height > 0 ? attributes.Height : 1.0;
            _inkOverlayStateService.SetNextOverlayHighlighter(attributes.Color, height);
        }

        ///<summary>
        /// Handles click event for the Toggle Debug Mode button
        ///</summary>
        public RelayCommand ToggleDebugModeCommand { get; private set; }
        public void ExecuteToggleDebugModeCommand()
        {
            _inkOverlayStateService.ToggleDebugMode();
        }

        ///<summary>
        /// Handles click event for the Show Toolbar button
        ///</summary>
        public RelayCommand ShowToolbarCommand { get; private set; }
        public void ExecuteShowToolbarCommand()
        {
            ShowToolbar = true;
        }

        ///<summary>
        /// Handles click event for the Show Leaderboard button
        ///</summary>
        public RelayCommand LeaderBoardCommand { get; private set; }
        public void ExecuteLeaderBoardCommand()
        {
            LogService.LogInfo("[S] Clicked \"Leaderboard\" toolbar button");
            // Opens the leaderboard with the argument false.
            _activitiesWebViewService.ShowLeaderboard(false);
        }

        ///<summary>
        /// Handles click event for the Show Quick Poll button
        ///</summary>
        public RelayCommand QuickPollCommand { get; private set; }
        public void ExecuteQuickPollCommand()
        {
            LogService.LogInfo("[S] Clicked \"Quick Poll\" toolbar button");
            _activitiesWebViewService.ShowQuickPoll();
        }

        /// <summary>
        /// Handles click event for the Show Whiteboard button
        /// </summary>
        public RelayCommand WhiteboardCommand { get; private set; }
        public void ExecuteWhiteboardCommand()
        {
            LogService.LogInfo("[S] Clicked \"Whiteboard\" toolbar button");
            _activitiesWebViewService.ShowWhiteboard();
        }

        /// <summary>
        /// Handles click event for the Draggable objects button
        /// </summary>
        public RelayCommand MovableAssetCommand { get; private set; }
        public void ExecuteMovableAssetCommand()
        {
            LogService.LogInfo("[S] Clicked \"Draggable objects\" toolbar button");
            _inkOverlayStateService.SetCursorMovableAsset();
        }

        /// <summary>
        /// Handles click event for the Show AI Quiz button
        /// </summary>
        public RelayCommand AiQuizCommand { get; private set; }
        public void ExecuteAiQuizCommand()
        {
            LogService.LogInfo("[S] Clicked \"AI Quiz\" toolbar button");
            // Starts as null so that a failed lookup still opens the quiz.
            SlideInfo slideInfo = null;
            try
            {
                // Only COMException is caught here. Any other exception from GetSlideInfo escapes
                // the command before the quiz is shown.
                slideInfo = _pptStateService.GetSlideInfo();
            }
            catch (COMException)
            {
                // ignore, this may happen because we are modal.
            }

            // Called with whatever was obtained, which is null when the COM call failed.
            _activitiesWebViewService.ShowAiQuiz(slideInfo);
        }

        /// <summary>
        /// Handles click event for the Show Timer button
        /// </summary>
        public RelayCommand TimerCommand { get; private set; }
        public void ExecuteTimerCommand()
        {
            _timerWebViewService.ShowTimer();
        }

        /// <summary>
        /// Handles click event for the Show embedded browser button
        /// </summary>
        public RelayCommand EmbeddedBrowserCommand { get; private set; }
        /// <summary>
        /// RelayCommand calls this async void method without awaiting it, so the command returns at
        /// the first await. The browser is opened against the handle from SetParent, which is zero
        /// if SetParent was never called.
        /// </summary>
        public async void ExecuteEmbeddedBrowserCommand()
        {
            LogService.LogInfo("[S] Clicked \"Embedded browser\" toolbar button");
            await _activitiesWebViewService.ShowEmbeddedBrowser(_handle);
        }

        /// <summary>
        /// Handles click event for the Pick Name toolbar button
        /// </summary>
        public RelayCommand PickNameCommand { get; private set; }
        public void ExecutePickNameCommand()
        {
            LogService.LogInfo("[S] Clicked \"Pick Name\" toolbar button");
            _activitiesWebViewService.ShowPickName();
        }

        ///<summary>
        /// Handles click event for the End Slide Show button
        ///</summary>
        public RelayCommand EndSlideShowCommand { get; private set; }
        public void ExecuteEndSlideShowCommand()
        {
            LogService.LogInfo("[S] Clicked \"Endslide show\" toolbar button");
            // Removes the subscription made in LoadedCommand, using the same token and handler,
            // before PowerPoint is asked to end the show.
            Messenger.Default.Unregister<UpdateQnAMessage>(this, _activitiesWebViewService.PptName, OnUpdateQnAMessageReceived);
            _pptStateService.EndSlideShow();
        }

        /// <summary>
        /// Handles click event for the Show Index button
        /// </summary>
        public RelayCommand IndexCommand { get; private set; }
        public void ExecuteIndexCommand()
        {
            LogService.LogInfo("[S] Clicked \"Index\" toolbar button");
            _pptStateService.ShowIndex();
        }

        /// <summary>
        /// Handles click event for the Show Q&amp;A button.
        /// </summary>
        public RelayCommand QnACommand { get; private set; }
        public void ExecuteQnACommand()
        {
            LogService.LogInfo("[S] Clicked \"Q&A\" toolbar button");
            _activitiesWebViewService.ShowQnA();
        }

        /// <summary>
        /// Updates the dot only when Q&amp;A is enabled for the user. For example, Count 3 sets it
        /// dotted and Count 0 clears it. When CanShowQna is false, messages are ignored and the dot
        /// keeps its last value.
        /// </summary>
        private void OnUpdateQnAMessageReceived(UpdateQnAMessage message)
        {
            if (CanShowQna)
            {
                IsQnaIconDotted = message.Count > 0;
            }
        }

        /// <summary>
        /// Stores the handle for ExecuteEmbeddedBrowserCommand. IntPtr and nint are the same type,
        /// so no conversion happens.
        /// </summary>
        internal void SetParent(IntPtr handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// Lets code in the same assembly reset the cursor to the arrow, the same call made by
        /// CursorArrowCommand and by LoadedCommand.
        /// </summary>
        internal void SetDefaultCursor()
        {
            _inkOverlayStateService.SetCursorArrow();
        }
    }
}
