/*
 * Chooses the audio-recording button image from an activity's state flags. GetFullImagePath
 * returns a file path under the images folder, and GetImage returns a pack URI into this
 * assembly's Resources. Both walk the same decision tree and pick the same file name for the same
 * flags. isQuizMode and isCompetition are never read, because this activity has no competition
 * images.
 */
using CalvoDor2.Controls.Helpers;
using System.IO;

namespace CalvoDor2.Controls.Factory
{
    public class AudioRecordResource : ILoadImageFromResource
    {

        public string GetFullImagePath(
            string activityId,
            bool isLocked,
            bool isQuizMode,
            bool isActivityInProgress,
            bool isInEditMode)
        {
            // Only the file name is chosen below; it is joined to this folder with Path.Combine.
            string rootPath = Utilities.GetImagesDirectoryPath();

            //Activity In Progress
            if (isActivityInProgress & isLocked)
            {
                // Locked wins over every other flag. In progress and locked returns here, and each
                // not-in-progress branch below checks isLocked first, so any locked activity gets
                // ar_locked.png. The non-short-circuit & still yields true only when both flags
                // are true.
                return Path.Combine(rootPath, "ar_locked.png");

            }
            else
            {
                // A null or empty activityId picks the blue images and a non-empty one picks the
                // green images. Being in progress, but not locked, gives the disabled image of
                // that colour.
                if (string.IsNullOrEmpty(activityId))
                {
                    if (isActivityInProgress)
                    {
                        return Path.Combine(rootPath, "ar_blue_disabled.png");

                    }
                    else
                    {
                        if (isLocked)
                        {
                            return Path.Combine(rootPath, "ar_locked.png");

                        }
                        else
                        {
                            return Path.Combine(rootPath, "ar_blue.png");
                        }
                    }
                }
                else
                {
                    if (isActivityInProgress)
                    {
                        return Path.Combine(rootPath, "ar_green_disabled.png");

                    }
                    else
                    {
                        if (isLocked)
                        {
                            return Path.Combine(rootPath, "ar_locked.png");

                        }
                        else
                        {
                            // Edit mode matters only for a green, unlocked, idle activity. For
                            // example, a non-empty id that is not locked, not in progress and in
                            // edit mode gives ar_green_edit.png. A blue activity has no edit
                            // image.
                            if (isInEditMode)
                            {
                                return Path.Combine(rootPath, "ar_green_edit.png");

                            }
                            else
                            {
                                return Path.Combine(rootPath, "ar_green.png");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same tree as GetFullImagePath but returns pack URIs for images built into
        /// this assembly, so nothing is read from disk.
        /// </summary>
        public string GetImage(
            string activityId,
            bool isLocked,
            bool isCompetition,
            bool isActivityInProgress,
            bool isInEditMode)
        {
            //Activity In Progress
            if (isActivityInProgress & isLocked)
            {
                return "pack://application:,,,/CalvoDor2.Controls;component/Resources/ar_locked.png";
            }
            else
            {
                if (string.IsNullOrEmpty(activityId))
                {
                    if (isActivityInProgress)
                    {
                        return "pack://application:,,,/CalvoDor2.Controls;component/Resources/ar_blue_disabled.png";
                    }
                    else
                    {
                        if (isLocked)
                        {
                            return "pack://application:,,,/CalvoDor2.Controls;component/Resources/ar_locked.png";
                        }
                        else
                        {
                            return "pack://application:,,,/CalvoDor2.Controls;component/Resources/ar_blue.png";
                        }
                    }
                }
                else
                {
                    if (isActivityInProgress)
                    {
                        return "pack://application:,,,/CalvoDor2.Controls;component/Resources/ar_green_disabled.png";
                    }
                    else
                    {
                        if (isLocked)
                        {
                            return "pack://application:,,,/CalvoDor2.Controls;component/Resources/ar_locked.png";
                        }
                        else
                        {
                            if (isInEditMode)
                            {
                                return "pack://application:,,,/CalvoDor2.Controls;component/Resources/ar_green_edit.png";
                            }
                            else
                            {
                                return "pack://application:,,,/CalvoDor2.Controls;component/Resources/ar_green.png";
                            }
                        }
                    }
                }
            }

        }

    }
}
