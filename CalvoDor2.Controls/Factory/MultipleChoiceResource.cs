/*
 * Chooses the multiple-choice icon from the activity's state, as a path in the local images folder
 * (GetFullImagePath) or as a pack URI into this assembly's Resources (GetImage). Unlike the
 * single-set activity types, a quiz or competition flag selects a separate "_comp" set of blue,
 * green, disabled and edit icons. Both methods follow the same priority order: first
 * locked-and-running, then no id (blue), then id present (green). The same state therefore yields
 * the same file name in either form.
 */
using CalvoDor2.Controls.Helpers;
using System.IO;

namespace CalvoDor2.Controls.Factory
{
    public class MultipleChoiceResource : ILoadImageFromResource
    {
        public string GetFullImagePath(string activityId, bool isLocked, bool isQuizMode, bool isActivityInProgress, bool isInEditMode)
        {
            var folderPath = Utilities.GetImagesDirectoryPath();
            if (isActivityInProgress && isLocked)
                return Path.Combine(folderPath, "mc_locked.png");

            //If activity not started
            if (string.IsNullOrEmpty(activityId))
            {
                // Each inner if/else binds to the nearest if, so the outer else if (isLocked) is
                // reached only when the activity is not in progress.
                if (isActivityInProgress)
                    if (isQuizMode) return Path.Combine(folderPath, "mc_blue_comp_disabled.png");
                    else return Path.Combine(folderPath, "mc_blue_disabled.png");
                else if (isLocked)
                    return Path.Combine(folderPath, "mc_locked.png");
                else if (isQuizMode) return Path.Combine(folderPath, "mc_blue_comp.png");
                return Path.Combine(folderPath, "mc_blue.png");
            }

            // Edit mode is checked only after running and locked are ruled out. E.g. id set, not
            // running, not locked, quiz mode and editing returns mc_green_comp_edit.png, while the
            // same state without quiz mode returns mc_green_edit.png.
            if (isActivityInProgress)
            {
                if (isQuizMode) return Path.Combine(folderPath, "mc_green_comp_disabled.png");
                else return Path.Combine(folderPath, "mc_green_disabled.png");
            }
            else if (isLocked)
                return Path.Combine(folderPath, "mc_locked.png");
            else if (isQuizMode)
                if (isInEditMode) return Path.Combine(folderPath, "mc_green_comp_edit.png");
                else return Path.Combine(folderPath, "mc_green_comp.png");
            else if (isInEditMode) return Path.Combine(folderPath, "mc_green_edit.png");
            return Path.Combine(folderPath, "mc_green.png");
        }

        public string GetImage(string activityId, bool isLocked, bool isCompetition, bool isActivityInProgress, bool isInEditMode)
        {
            var packFolder = "pack://application:,,,/CalvoDor2.Controls;component/Resources/";
            if (isActivityInProgress && isLocked)
                return packFolder + "mc_locked.png";

            //If activity not started
            if (string.IsNullOrEmpty(activityId))
            {
                // Here isCompetition plays the part that isQuizMode plays in GetFullImagePath.
                if (isActivityInProgress)
                    if (isCompetition) return packFolder + "mc_blue_comp_disabled.png";
                    else return packFolder + "mc_blue_disabled.png";
                else if (isLocked) return packFolder + "mc_locked.png";
                else if (isCompetition) return packFolder + "mc_blue_comp.png";
                return packFolder + "mc_blue.png";
            }

            if (isActivityInProgress)
            {
                if (isCompetition) return packFolder + "mc_green_comp_disabled.png";
                else return packFolder + "mc_green_disabled.png";
            }
            else if (isLocked) return packFolder + "mc_locked.png";
            else if (isCompetition)
                if (isInEditMode) return packFolder + "mc_green_comp_edit.png";
                else return packFolder + "mc_green_comp.png";
            else if (isInEditMode) return packFolder + "mc_green_edit.png";
            return packFolder + "mc_green.png";
        }
    }
}
