/*
 * Picks the short-answer icon for an activity state, as a file path under the local images folder
 * or as a pack URI into this assembly's Resources. The two methods share one priority order and
 * one set of file names, and the quiz or competition flag has no effect on the choice.
 */
using CalvoDor2.Controls.Helpers;
using System.IO;

namespace CalvoDor2.Controls.Factory
{
    public class ShortAnswerResource : ILoadImageFromResource
    {
        public string GetFullImagePath(string activityId, bool isLocked, bool isQuizMode, bool isActivityInProgress, bool isInEditMode)
        {
            var folderPath = Utilities.GetImagesDirectoryPath();

            // Running and locked together always gives the locked icon, whether or not an id
            // exists.
            if (isActivityInProgress && isLocked)
                return Path.Combine(folderPath, "sa_locked.png");

            //If activity not started
            if (string.IsNullOrEmpty(activityId))
            {
                // Without an id only the blue set or the locked icon is possible, and edit mode is
                // ignored; e.g. no id and running gives sa_blue_disabled.png.
                if (isActivityInProgress) return Path.Combine(folderPath, "sa_blue_disabled.png");
                else if (isLocked) return Path.Combine(folderPath, "sa_locked.png");
                return Path.Combine(folderPath, "sa_blue.png");
            }

            if (isActivityInProgress) return Path.Combine(folderPath, "sa_green_disabled.png");
            else if (isLocked) return Path.Combine(folderPath, "sa_locked.png");
            else if (isInEditMode) return Path.Combine(folderPath, "sa_green_edit.png");
            return Path.Combine(folderPath, "sa_green.png");
        }

        public string GetImage(string activityId, bool isLocked, bool isCompetition, bool isActivityInProgress, bool isInEditMode)
        {
            var packFolder = "pack://application:,,,/CalvoDor2.Controls;component/Resources/";
            if (isActivityInProgress && isLocked)
                return packFolder + "sa_locked.png";

            //If activity not started
            if (string.IsNullOrEmpty(activityId))
            {
                if (isActivityInProgress) return packFolder + "sa_blue_disabled.png";
                else if (isLocked) return packFolder + "sa_locked.png";
                return packFolder + "sa_blue.png";
            }

            if (isActivityInProgress) return packFolder + "sa_green_disabled.png";
            else if (isLocked) return packFolder + "sa_locked.png";
            else if (isInEditMode) return packFolder + "sa_green_edit.png";
            return packFolder + "sa_green.png";
        }
    }
}
