/*
 * The enums that the messages in this folder carry: what a toolbar message asks for, which
 * annotation tool and pen colour it applies to, what to do with the selected shapes' draggable
 * metadata, and whether a voting round started or stopped.
 */
namespace CalvoDor2.Controls.Messages
{
    public enum ToolbarAction
    {
        Annotation,
        Next,
        Previous,
        Leaderboard,
        QuickPoll,
        PickName,
        EndSlideShow
    }

    public enum AnnotationType
    {
        NormalCursor,
        Arrow,
        Laser,
        Pen,
        Highlighter,
        Eraser
    }

    public enum PenType
    {
        Black,
        Red,
        Blue,
        White
    }

    /// <summary>
    /// Add makes the selected shapes draggable; Revert turns them back into plain shapes.
    /// </summary>
    public enum DraggableMetadataAction
    {
        Add,
        Revert
    }

    /// <summary>
    /// Carried by FileMessage, which nothing sends yet.
    /// </summary>
    public enum FileAction
    {
    }

    public enum VotingAction
    {
        Started,
        Stopped
    }
}
