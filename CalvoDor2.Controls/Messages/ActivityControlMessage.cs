/*
 * Message types exchanged through the MVVM Light messenger to coordinate activities, slides,
 * sessions, windows and web views. Most are empty classes whose type alone is the signal, because
 * the messenger delivers by message type. The rest carry only the fields a receiver needs.
 * Activity-specific messages share ActivityMessageBase for the target activity id and whether that
 * activity has responses.
 */
using CalvoDor2.Core.Model;
using System;

namespace CalvoDor2.Controls.Messages
{
    /// <summary>
    /// Describes the activity control to show: its kind, the activity, the user's plan, the current
    /// slide id, and, for draggable activities, the state of the selected shape.
    /// </summary>
    public class ActivityControlMessage
    {
        public ActivityType Type { get; set; }
        public Activity Activity { get; set; }
        public bool IsPro { get; set; }
        public bool IsDraggable { get; set; }
        public DraggableObjectInfo DraggableMetadata { get; set; }
        public int CurrentSlideId { get; set; }
    }

    public class DraggableObjectInfo
    {
        public int DraggableObjectCount { get; set; }
        public bool IsShapeSelected { get; set; }
        public bool IsShapeHasMetadata { get; set; }
        public bool IsShapeHasAnimation { get; set; }
    }

    /// <summary>
    /// Abstract, so it is only sent through a subclass. ActivityId names the target activity, and
    /// HasResponses tells the receiver whether responses already exist.
    /// </summary>
    public abstract class ActivityMessageBase
    {
        public string ActivityId { get; set; }
        public bool HasResponses { get; set; }
    }

    public class ChangeClassCodeLabelColorMessage
    {
        public bool CanChangeColor { get; set; }
    }

    public class CheckForUpdateMessage { }

    public class DraggableMetadataMessage { public DraggableMetadataAction Action { get; set; } }

    public class BackToActivityMessage { }
    public class ClassSessionUpdatedMessage { public CalvoDor2.Core.DTO.ClassSession Session { get; set; } }
    public class CloseHelpDeskMessage { }
    public class CloseSlideShowViewMessage { public bool IsKickedOut { get; set; } public bool IsSignalRNotConnected { get; set; } }
    /// <summary>
    /// RestoreWebView starts true, so a sender that leaves it unset asks for the web view to be
    /// restored.
    /// </summary>
    public class CloseSubmissionMessage : ActivityMessageBase { public bool RestoreWebView { get; set; } = true; }
    public class DeleteAllResponsesMessage { }

    public class FileMessage { public FileAction Action { get; set; } public string PdfPath { get; set; } }

    public class HideMainWindowMessage { }

    /// <summary>
    /// Uses the ActivityType from CalvoDor2.Controls.Enums, written out in full, whereas
    /// ActivityControlMessage uses the unqualified name.
    /// </summary>
    public class InsertActivityMessage { public CalvoDor2.Controls.Enums.ActivityType Type { get; set; } public bool IsDuringSlideShow { get; set; } }
    public class InsertAiQuizSlideMessage { public string Data { get; set; } }
    public class InsertBrowserPageAsSlideMessage { public string Path { get; set; } }
    public class InsertMoveableObjectAsShapeMessage { public string Base64ImageData { get; set; } }
    public class InsertSlideMessage { public string Data { get; set; } }
    public class InsertWhiteboardMessage { public string EncodedImage { get; set; } }

    public class LanguageChangeMessage { }
    public class LeaderboardMessage { }

    public class NavigateToActivitySlideMessage { public string ActivityId { get; set; } }

    public class ReconnectPresenterMessage { }
    public class ResetActivityMessage : ActivityMessageBase { }
    public class ResetControlsMessage { }
    public class ResetToolbarControlsMessage { }
    /// <summary>
    /// RestartActivityId is a separate field from the inherited ActivityId, and both travel
    /// together.
    /// </summary>
    public class RestartActivityMessage : ActivityMessageBase { public string RestartActivityId { get; set; } }

    /// <summary>
    /// The constructor fills Info with an empty LoginInfo, so receivers get a non-null object with
    /// default values unless the sender replaces it.
    /// </summary>
    public class RibbonInValidateMessage { public RibbonInValidateMessage() { Info = new Model.LoginInfo(); }
        public Model.LoginInfo Info { get; set; } }

    public class SaveSlidesMessage { }
    public class SendFirstUsageLogMessage { }
    public class SessionStartedMessage { }
    public class ShowDragableObjectsMessage { }
    public class ShowMainWindowMessage { }
    public class SignalRNotConnectedMessage { }
    public class SignInMessage { }
    public class SignInOnCrashMessage { }
    public class SlideShowMessage { }

    public class SlidesMessage { public System.Collections.Generic.List<CalvoDor2.Core.Model.Slide> Slides { get; set; } public int CurrentSlideId { get; set; } }
    /// <summary>
    /// Wraps a whole SlidesMessage, so the slide list and current slide id travel inside the start
    /// request.
    /// </summary>
    public class StartSessionMessage { public SlidesMessage SlidesMessage { get; set; } }
    public class StartSlideshowAgainMessage { }

    public class SyncCountDownMessage { public int RemainingSeconds { get; set; } }
    public class SyncWebviewInstanceMessage { public string Data { get; set; } public WebviewInstanceType WebViewType { get; set; } }
    public class TaskPaneMessage { public Action Action { get; set; } }
    public class TimerDataMessage { public CalvoDor2.Core.DTO.TimerInfo Info { get; set; } }

    public class ResetToolbarActionsMessage { }
}
