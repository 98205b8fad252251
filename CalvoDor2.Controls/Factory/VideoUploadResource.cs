/*
 * Picks the video-upload icon for an activity state, as a file path under the local images folder
 * or as a pack URI into this assembly's Resources. Both methods share the same ordering of the
 * flags and the same file names, and neither reads the quiz or competition flag.
 */
using CalvoDor2.Controls.Helpers;
using System.IO;

namespace CalvoDor2.Controls.Factory
{
    public class VideoUploadResource : ILoadImageFromResource
    {
        public string GetFullImagePath(string activityId, bool isLocked, bool isQuizMode, bool isActivityInProgress, bool isInEditMode)
        {
            var folderPath = Utilities.GetImagesDirectoryPath();

            // Checked first, so locked while running beats every other combination.
            if (isActivityInProgress && isLocked)
                return Path.Combine(folderPath, "vu_locked.png");

            //If activity not started
            if (string.IsNullOrEmpty(activityId))
            {
                if (isActivityInProgress) return Path.Combine(folderPath, "vu_blue_disabled.png");
                else if (isLocked) return Path.Combine(folderPath, "vu_locked.png");
                return Path.Combine(folderPath, "vu_blue.png");
            }

            // Running outranks edit mode: an activity with an id that is running while in edit
            // mode still gets vu_green_disabled.png, and vu_green_edit.png appears only when the
            // activity is neither running nor locked.
            if (isActivityInProgress) return Path.Combine(folderPath, "vu_green_disabled.png");
            else if (isLocked) return Path.Combine(folderPath, "vu_locked.png");
            else if (isInEditMode) return Path.Combine(folderPath, "vu_green_edit.png");
            return Path.Combine(folderPath, "vu_green.png");
        }

        public string GetImage(string activityId, bool isLocked, bool isCompetition, bool isActivityInProgress, bool isInEditMode)
        {
            var packFolder = "pack://application:,,,/CalvoDor2.Controls;component/Resources/";
            if (isActivityInProgress && isLocked)
                return packFolder + "vu_locked.png";

            //If activity not started
            if (string.IsNullOrEmpty(activityId))
            {
                if (isActivityInProgress) return packFolder + "vu_blue_disabled.png";
                else if (isLocked) return packFolder + "vu_locked.png";
                return packFolder + "vu_blue.png";
            }

            if (isActivityInProgress) return packFolder + "vu_green_disabled.png";
            else if (isLocked) return packFolder + "vu_locked.png";
            else if (isInEditMode) return packFolder + "vu_green_edit.png";
            return packFolder + "vu_green.png";
        }
    }
}
