/*
 * Picks the word-cloud icon for an activity state, as a file path under the local images folder or
 * as a pack URI into this assembly's Resources. The two methods use one priority order, so they
 * differ only in how the location is formed. The quiz or competition flag is ignored.
 */
using CalvoDor2.Controls.Helpers;
using System.IO;

namespace CalvoDor2.Controls.Factory
{
    public class WordCloudResource : ILoadImageFromResource
    {
        public string GetFullImagePath(string activityId, bool isLocked, bool isQuizMode, bool isActivityInProgress, bool isInEditMode)
        {
            var folderPath = Utilities.GetImagesDirectoryPath();

            // Running and locked together short-circuits to the locked icon before the id is
            // looked at.
            if (isActivityInProgress && isLocked)
                return Path.Combine(folderPath, "wc_locked.png");

            //If activity not started
            if (string.IsNullOrEmpty(activityId))
            {
                // No id means the blue set, where edit mode plays no part; e.g. no id, not
                // running, not locked and editing gives wc_blue.png.
                if (isActivityInProgress) return Path.Combine(folderPath, "wc_blue_disabled.png");
                else if (isLocked) return Path.Combine(folderPath, "wc_locked.png");
                return Path.Combine(folderPath, "wc_blue.png");
            }

            if (isActivityInProgress) return Path.Combine(folderPath, "wc_green_disabled.png");
            else if (isLocked) return Path.Combine(folderPath, "wc_locked.png");
            else if (isInEditMode) return Path.Combine(folderPath, "wc_green_edit.png");
            return Path.Combine(folderPath, "wc_green.png");
        }

        public string GetImage(string activityId, bool isLocked, bool isCompetition, bool isActivityInProgress, bool isInEditMode)
        {
            var packFolder = "pack://application:,,,/CalvoDor2.Controls;component/Resources/";
            if (isActivityInProgress && isLocked)
                return packFolder + "wc_locked.png";

            //If activity not started
            if (string.IsNullOrEmpty(activityId))
            {
                if (isActivityInProgress) return packFolder + "wc_blue_disabled.png";
                else if (isLocked) return packFolder + "wc_locked.png";
                return packFolder + "wc_blue.png";
            }

            if (isActivityInProgress) return packFolder + "wc_green_disabled.png";
            else if (isLocked) return packFolder + "wc_locked.png";
            else if (isInEditMode) return packFolder + "wc_green_edit.png";
            return packFolder + "wc_green.png";
        }
    }
}
