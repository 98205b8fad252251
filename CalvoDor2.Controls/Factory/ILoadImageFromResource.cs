/*
 * Picks an activity type's button image for a state: GetFullImagePath as a file in the images
 * folder, GetImage as a pack URI into this assembly's Resources.
 */
namespace CalvoDor2.Controls.Factory
{
    public interface ILoadImageFromResource
    {
        string GetFullImagePath(string activityId, bool isLocked, bool isQuizMode, bool isActivityInProgress, bool isInEditMode);

        string GetImage(string activityId, bool isLocked, bool isCompetition, bool isActivityInProgress, bool isInEditMode);
    }
}
