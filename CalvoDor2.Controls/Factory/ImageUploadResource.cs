/*
 * Chooses the image-upload activity icon from the activity's state. GetFullImagePath returns it as
 * a path inside the local images folder, and GetImage returns it as a pack URI into this
 * assembly's Resources. Both methods apply the same priority, so a given state maps to the same
 * file name in either form. The quiz or competition flag is accepted but never read.
 */
using CalvoDor2.Controls.Helpers;
using System.IO;

namespace CalvoDor2.Controls.Factory
{
    public class ImageUploadResource : ILoadImageFromResource
    {
        public string GetFullImagePath(string activityId, bool isLocked, bool isQuizMode, bool isActivityInProgress, bool isInEditMode)
        {
            var folderPath = Utilities.GetImagesDirectoryPath();

            // Locked while in progress wins over everything else, including whether the activity
            // has an id yet.
            if (isActivityInProgress && isLocked)
                return Path.Combine(folderPath, "iu_locked.png");

            //If activity not started
            if (string.IsNullOrEmpty(activityId))
            {
                if (isActivityInProgress) return Path.Combine(folderPath, "iu_blue_disabled.png");
                else if (isLocked) return Path.Combine(folderPath, "iu_locked.png");
                return Path.Combine(folderPath, "iu_blue.png");
            }

            // With an id the green set is used, and edit mode shows only when the activity is
            // neither running nor locked; e.g. id "a1", not running, not locked and editing gives
            // iu_green_edit.png.
            if (isActivityInProgress) return Path.Combine(folderPath, "iu_green_disabled.png");
            else if (isLocked) return Path.Combine(folderPath, "iu_locked.png");
            else if (isInEditMode) return Path.Combine(folderPath, "iu_green_edit.png");
            return Path.Combine(folderPath, "iu_green.png");
        }

        public string GetImage(string activityId, bool isLocked, bool isCompetition, bool isActivityInProgress, bool isInEditMode)
        {
            var packFolder = "pack://application:,,,/CalvoDor2.Controls;component/Resources/";
            if (isActivityInProgress && isLocked)
                return packFolder + "iu_locked.png";

            //If activity not started
            if (string.IsNullOrEmpty(activityId))
            {
                if (isActivityInProgress) return packFolder + "iu_blue_disabled.png";
                else if (isLocked) return packFolder + "iu_locked.png";
                return packFolder + "iu_blue.png";
            }

            if (isActivityInProgress) return packFolder + "iu_green_disabled.png";
            else if (isLocked) return packFolder + "iu_locked.png";
            else if (isInEditMode) return packFolder + "iu_green_edit.png";
            return packFolder + "iu_green.png";
        }
    }
}
