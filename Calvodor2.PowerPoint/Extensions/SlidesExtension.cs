/*
 * Extension methods over a presentation's Slides collection: hiding the activity button on every
 * slide that is shown, finding the slide and Activity linked to an activity id through each
 * slide's activity button, and moving forward past AI-quiz slides. Lookups scan slides in
 * collection order and stop at the first match. The lookups build on
 * SlideExtension.GetActivityButton and IsAiQuizSlide from the Slide extensions.
 */
using System;
using System.Runtime.CompilerServices;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using Calvodor2.Logging;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

namespace Calvodor2.PowerPoint.Extensions
{
    public static class SlidesExtension
    {
        public static void HideActivityButtons(this Slides slides)
        {
            LogService.LogDebug("Hiding activity buttons");

            // Slides marked hidden in the slide show are skipped and keep their buttons as they
            // are.
            foreach (Slide slide in slides)
            {
                if (slide.SlideShowTransition.Hidden != MsoTriState.msoTrue)
                {
                    try
                    {
                        foreach (Shape shape in slide.Shapes)
                        {
                            if (shape.Name == "btnFendelixActivityCp2" || shape.Name == "btnFendelixActivity")
                            {
                                try
                                {
                                    if (shape.Visible == MsoTriState.msoTrue)
                                    {
                                        shape.Visible = MsoTriState.msoFalse;
                                    }
                                    // Stops at the first shape carrying either button name,
                                    // whether or not setting its visibility succeeded, so any
                                    // further matching shapes on the same slide are not processed.
                                    break;
                                }
                                catch
                                {
                                    LogService.LogDebug("Unable to set the visibility of Shape");
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure while enumerating one slide's shapes is logged and the loop
                        // continues with the next slide.
                        LogService.LogDebug(e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Matches a slide whose activity button's Activity has the given id as either its base
        /// activity id, which is tested first, or its own id; the first such slide wins, and when
        /// none matches both tuple parts keep their default values.
        /// </summary>
        public static (Activity activity, Slide slide) GetSlideAndActivityByActivityId(this Slides slides, string activityId)
        {
            var activity = default(Activity);
            var slide = default(Slide);

            foreach (Slide s in slides)
            {
                var shape = s.GetActivityButton();
                if (shape != null)
                {
                    var info = shape.GetActivity();
                    if (info != null)
                    {
                        if (info.ActivityBase.ActivityId == activityId)
                        {
                            activity = info;
                            slide = s;
                            break;
                        }
                        if (info.ActivityId == activityId)
                        {
                            activity = info;
                            slide = s;
                            break;
                        }
                    }
                }
            }
            return (activity, slide);
        }

        /// <summary>
        /// Like the lookup above, but matches only the base activity id, so an Activity whose own
        /// id equals activityId is not found.
        /// </summary>
        public static (Activity activity, Slide slide) GetSlideAndActivityByBaseActivityId(this Slides slides, string activityId)
        {
            var activity = default(Activity);
            var slide = default(Slide);

            foreach (Slide s in slides)
            {
                var shape = s.GetActivityButton();
                if (shape != null)
                {
                    var info = shape.GetActivity();
                    if (info != null && info.ActivityBase.ActivityId == activityId)
                    {
                        activity = info;
                        slide = s;
                        break;
                    }
                }
            }
            return (activity, slide);
        }

        /// <summary>
        /// Scans 1-based slide indexes from currentIndex forward and returns the first slide that
        /// is not an AI quiz. With 5 slides and currentIndex 3, if slides 3 and 4 are quizzes and 5
        /// is not, it returns 5; if 3 to 5 are all quizzes, it returns 6, one past the last slide.
        /// If currentIndex exceeds the count, the loop does not run and currentIndex is returned.
        /// </summary>
        public static int GetIndexOfNonAiQuizSlide(this Slides slides, int currentIndex)
        {
            LogService.LogDebug("Getting index of non ai quiz slide");

            for (var index = currentIndex; index <= slides.Count; index++)
            {
                if (!slides[index].IsAiQuizSlide())
                {
                    return index;
                }

                if (index == slides.Count)
                {
                    return index + 1;
                }
            }

            return currentIndex;
        }
    }
}
