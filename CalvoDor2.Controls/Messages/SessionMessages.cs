/*
 * Messages sent between the add-in's services and the controls during a session and around the
 * signed-in user: participant and Q&A counts, voting start and stop, uploaded slide images, web
 * view start-up, the selected shape request and the language change.
 */
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;

namespace CalvoDor2.Controls.Messages
{
    public class UpdateParticipantCountMessage { public int Count { get; set; } }
    public class UpdateQnAMessage { public int Count { get; set; } }
    public class VotingActionMessage { public VotingAction VotingAction { get; set; } }
    public class UploadedSlideInfoMessage { public UploadedSlideInfo Info { get; set; } }

    /// <summary>
    /// IsPreparing false tells listeners that a web view stopped starting up, whether it loaded or
    /// failed.
    /// </summary>
    public class Webview2InitializationMessage { public bool IsPreparing { get; set; } }
    public class WebView2RuntimeNotFoundMessage { }
    public class UseCurrentSelectedShapeMessage { }
    public class UpdateLocalizationMessage { }

    public class UserLoadedMessage { public bool IsUserLoaded { get; set; } public User User { get; set; } }
    public class UserUnloadedMessage { public PayloadStatus Status { get; set; } }
}
