/*
 * Chooses the fill-in-the-blank button image from an activity's state flags. GetFullImagePath
 * returns a file path under the images folder, and GetImage returns a pack URI into this
 * assembly's Resources. Both walk the same tree: locked first, then blue or green by whether
 * activityId is empty, then disabled when in progress. Competition and edit variants are chosen
 * last. The competition flag is named isQuizMode in the first method and isCompetition in the
 * second, but it does the same job in both.
 */
using CalvoDor2.Controls.Helpers;
using System.IO;

namespace CalvoDor2.Controls.Factory
{
    public class FillinBlanksResource : ILoadImageFromResource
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
                // not-in-progress branch checks isLocked first, so any locked activity gets
                // fb_locked.png regardless of competition or edit mode.
                return Path.Combine(rootPath, "fb_locked.png");


            }
            else
            {
                // A null or empty activityId picks the blue images and a non-empty one picks the
                // green images.
                if (string.IsNullOrEmpty(activityId))
                {
                    if (isActivityInProgress)
                    {
                        // While in progress, the competition flag still chooses between the two
                        // disabled images. For example, an empty id that is in progress, not
                        // locked, in quiz mode gives fb_blue_comp_disabled.png.
                        if (isQuizMode)
                        {
                            return Path.Combine(rootPath, "fb_blue_comp_disabled.png");

                        }
                        else
                        {
                            return Path.Combine(rootPath, "fb_blue_disabled.png");

                        }
                    }
                    else
                    {
                        if (isLocked)
                        {
                            return Path.Combine(rootPath, "fb_locked.png");

                        }
                        else
                        {
                            // A blue idle activity has no edit image, so isInEditMode is ignored
                            // on this side.
                            if (isQuizMode)
                            {
                                return Path.Combine(rootPath, "fb_blue_comp.png");

                            }
                            else
                            {
                                return Path.Combine(rootPath, "fb_blue.png");

                            }
                        }
                    }
                }
                else
                {
                    if (isActivityInProgress)
                    {
                        if (isQuizMode)
                        {
                            return Path.Combine(rootPath, "fb_green_comp_disabled.png");

                        }
                        else
                        {
                            return Path.Combine(rootPath, "fb_green_disabled.png");

                        }
                    }
                    else
                    {
                        if (isLocked)
                        {
                            return Path.Combine(rootPath, "fb_locked.png");

                        }
                        else
                        {
                            // Only a green, unlocked, idle activity uses both remaining flags,
                            // which gives four results. For example, quiz mode and edit mode give
                            // fb_green_comp_edit.png, quiz mode alone gives fb_green_comp.png,
                            // edit mode alone gives fb_green_edit.png, and neither gives
                            // fb_green.png.
                            if (isQuizMode)
                            {
                                if (isInEditMode)
                                {
                                    return Path.Combine(rootPath, "fb_green_comp_edit.png");
                                }
                                else
                                {
                                    return Path.Combine(rootPath, "fb_green_comp.png");
                                }
                            }
                            else
                            {
                                if (isInEditMode)
                                {
                                    return Path.Combine(rootPath, "fb_green_edit.png");
                                }
                                else
                                {
                                    return Path.Combine(rootPath, "fb_green.png");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same tree as GetFullImagePath, but returns pack URIs for images built into
        /// this assembly, so nothing is read from disk, and isCompetition takes the place of
        /// isQuizMode.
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
                // A locked activity gets the locked image here, and in the idle branches below,
                // whatever the other flags are.
                return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_locked.png";
            }
            else
            {
                if (string.IsNullOrEmpty(activityId))
                {
                    if (isActivityInProgress)
                    {
                        // In progress, the competition flag picks the _comp disabled image;
                        // otherwise the plain disabled one is used.
                        if (isCompetition)
                        {
                            return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_blue_comp_disabled.png";
                        }
                        else
                        {
                            return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_blue_disabled.png";
                        }
                    }
                    else
                    {
                        if (isLocked)
                        {
                            return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_locked.png";
                        }
                        else
                        {
                            if (isCompetition)
                            {
                                return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_blue_comp.png";
                            }
                            else
                            {
                                return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_blue.png";
                            }
                        }
                    }
                }
                else
                {
                    if (isActivityInProgress)
                    {
                        if (isCompetition)
                        {
                            return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_green_comp_disabled.png";
                        }
                        else
                        {
                            return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_green_disabled.png";
                        }
                    }
                    else
                    {
                        if (isLocked)
                        {
                            return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_locked.png";
                        }
                        else
                        {
                            // Only a green, unlocked, idle activity also looks at edit mode, which
                            // gives the four green images.
                            if (isCompetition)
                            {
                                if (isInEditMode)
                                {
                                    return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_green_comp_edit.png";
                                }
                                else
                                {
                                    return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_green_comp.png";
                                }
                            }
                            else
                            {
                                if (isInEditMode)
                                {
                                    return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_green_edit.png";
                                }
                                else
                                {
                                    return "pack://application:,,,/CalvoDor2.Controls;component/Resources/fb_green.png";
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
