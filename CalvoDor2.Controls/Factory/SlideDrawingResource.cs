/*
 * Picks the slide-drawing icon for an activity state, as a file path under the local images folder
 * or as a pack URI into this assembly's Resources. Both methods rank the flags identically:
 * running-and-locked first, then no id, then id present. The quiz or competition flag is not
 * consulted.
 */
using CalvoDor2.Controls.Helpers;
using System.IO;

namespace CalvoDor2.Controls.Factory
{
    public class SlideDrawingResource : ILoadImageFromResource
    {
        public string GetFullImagePath(string activityId, bool isLocked, bool isQuizMode, bool isActivityInProgress, bool isInEditMode)
        {
            var folderPath = Utilities.GetImagesDirectoryPath();
            // This check comes before the id test, so a running, locked activity shows the locked
            // icon even with no id.
            if (isActivityInProgress && isLocked)
                return Path.Combine(folderPath, "sd_locked.png");


            //If activity not started
            if (string.IsNullOrEmpty(activityId))
            {
                // For an activity with no id that is not running, being locked gives sd_locked.png
                // and otherwise sd_blue.png, whatever the edit flag says.
                if (isActivityInProgress) return Path.Combine(folderPath, "sd_blue_disabled.png");
                else if (isLocked) return Path.Combine(folderPath, "sd_locked.png");
                return Path.Combine(folderPath, "sd_blue.png");
            }

            if (isActivityInProgress) return Path.Combine(folderPath, "sd_green_disabled.png");
            else if (isLocked) return Path.Combine(folderPath, "sd_locked.png");
            else if (isInEditMode) return Path.Combine(folderPath, "sd_green_edit.png");
            return Path.Combine(folderPath, "sd_green.png");
        }

        public string GetImage(string activityId, bool isLocked, bool isCompetition, bool isActivityInProgress, bool isInEditMode)
        {
            var packFolder = "pack://application:,,,/CalvoDor2.Controls;component/Resources/";
            if (isActivityInProgress && isLocked)
                return packFolder + "sd_locked.png";

            //If activity not started
            if (string.IsNullOrEmpty(activityId))
            {
                if (isActivityInProgress) return packFolder + "sd_blue_disabled.png";
                else if (isLocked) return packFolder + "sd_locked.png";
                return packFolder + "sd_blue.png";
            }

            if (isActivityInProgress) return packFolder + "sd_green_disabled.png";
            else if (isLocked) return packFolder + "sd_locked.png";
            else if (isInEditMode) return packFolder + "sd_green_edit.png";
            return packFolder + "sd_green.png";
        }
    }
}
