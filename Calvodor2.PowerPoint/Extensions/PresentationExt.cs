/*
 * Extension methods that read and adjust an open PowerPoint presentation through COM. They check
 * whether it is the tracked presentation, show or hide activity buttons, count playable slides,
 * and look up activity slides, quiz ids and custom layouts. Every COM property read or call goes
 * through ComSafeExecutor with a fallback value (null, 0, empty string, -1 or msoTrue). The
 * methods treat that fallback as "unreadable" and skip or stop rather than throw. Several results
 * depend on static state kept in PresentationStatus and NavigationNotification, so they reflect
 * whatever the rest of the program has stored there.
 */
using CalvoDor2.Controls.Navigation.Helpers;
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using Calvodor2.PowerPoint.Helpers;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using System.Collections.Generic;

namespace Calvodor2.PowerPoint.Extensions
{
    /// <summary>
    /// Holds no state of its own: each method reads the presentation again through COM on every
    /// call, so results reflect the document at that moment.
    /// </summary>
    public static class PresentationExt
    {
        /// <summary>
        /// Gets whether this is the current presentation
        /// </summary>
        /// <param name="presentation"></param>
        /// <returns></returns>
        public static bool IsCurrentPresentation(this Presentation presentation)
        {
            // FullName is read with one retry attempt, and a name that can't be read becomes null.
            // The result is an ordinal string comparison with PresentationStatus.PresentationName.
            // A path that differs only in letter case counts as a different presentation, and a
            // null name matches only when the stored name is also null.
            return ComSafeExecutor.Execute(
                operation: () => presentation.FullName,
                defaultValue: () => null,
                comName: "Presentation.FullName",
                context: PptMode.Background,
                module: CpModule.PowerPoint,
                maxRetryAttempts: 1,
                retryDelayMilliseconds: 200,
                validationStrategy: () => presentation != null) == PresentationStatus.PresentationName;
        }

        /// <summary>
        /// Gets whether this slide show window is the current slide show window
        /// </summary>
        /// <param name="wn"></param>
        /// <returns></returns>
        public static bool UseThisSlideShowWindow(this SlideShowWindow wn)
        {
            // With no window passed in, or none stored yet, the answer is true, so callers act on
            // any window until PresentationStatus.SlideShowWindow has been set.
            if (wn == null || PresentationStatus.SlideShowWindow == null)
            {
                return true;
            }

            // On these COM interface types, == compares the references of the runtime wrappers,
            // not the windows' content.
            return wn == PresentationStatus.SlideShowWindow;
        }

        /// <summary>
        /// Initials the activities state
        /// </summary>
        public static void PopulateActivities(this Presentation presentation, MsoTriState state)
        {
            // Applies the given visibility to activity button shapes on slides that are not
            // hidden. A null presentation fails the validation lambda, and like an unreadable
            // slide list it yields null, so the method returns without changing any shape.
            Slides slides = ComSafeExecutor.Execute(
                operation: () => presentation.Slides,
                defaultValue: () => null,
                comName: "Presentation.Slides",
                context: PptMode.Background,
                module: CpModule.PowerPoint,
                maxRetryAttempts: 1,
                retryDelayMilliseconds: 200,
                validationStrategy: () => presentation != null);
            if (slides == null)
            {
                return;
            }

            int slidesCount = ComSafeExecutor.Execute(
                operation: () => slides.Count,
                defaultValue: () => 0,
                comName: "Slides.Count",
                context: PptMode.Background,
                module: CpModule.PowerPoint,
                maxRetryAttempts: 1,
                retryDelayMilliseconds: 200);

            // COM collections are 1-based, so the loop runs from 1 to Count inclusive. A count of
            // 0, which is also the fallback when Count can't be read, skips the loop entirely.
            for (int i = 1; i <= slidesCount; i++)
            {
                Slide slide = ComSafeExecutor.Execute(
                    operation: () => slides[i],
                    defaultValue: () => null,
                    comName: $"Slides[{i}]",
                    context: PptMode.Background,
                    module: CpModule.PowerPoint,
                    maxRetryAttempts: 1,
                    retryDelayMilliseconds: 200);
                if (slide == null)
                {
                    continue;
                }

                // The fallback is msoTrue, so a slide whose hidden flag can't be read is treated
                // as hidden, and its buttons keep their current visibility.
                if (ComSafeExecutor.Execute(
                    operation: () => slide.SlideShowTransition.Hidden,
                    defaultValue: () => MsoTriState.msoTrue,
                    comName: $"Slide[{i}].SlideShowTransition.Hidden",
                    context: PptMode.Background,
                    module: CpModule.PowerPoint,
                    maxRetryAttempts: 1,
                    retryDelayMilliseconds: 200) == MsoTriState.msoTrue)
                {
                    continue;
                }

                Shapes shapes = ComSafeExecutor.Execute(
                    operation: () => slide.Shapes,
                    defaultValue: () => null,
                    comName: $"Slide[{i}].Shapes",
                    context: PptMode.Background,
                    module: CpModule.PowerPoint,
                    maxRetryAttempts: 1,
                    retryDelayMilliseconds: 200);
                if (shapes == null)
                {
                    continue;
                }

                // An unreadable shape count falls back to 0, which leaves this slide's shapes
                // untouched.
                int shapesCount = ComSafeExecutor.Execute(
                    operation: () => shapes.Count,
                    defaultValue: () => 0,
                    comName: $"Slide[{i}].Shapes.Count",
                    context: PptMode.Background,
                    module: CpModule.PowerPoint,
                    maxRetryAttempts: 1,
                    retryDelayMilliseconds: 200);

                for (int j = 1; j <= shapesCount; j++)
                {
                    Shape shape = ComSafeExecutor.Execute(
                        operation: () => shapes[j],
                        defaultValue: () => null,
                        comName: $"Slide[{i}].Shapes[{j}]",
                        context: PptMode.Background,
                        module: CpModule.PowerPoint,
                        maxRetryAttempts: 1,
                        retryDelayMilliseconds: 200);
                    if (shape == null)
                    {
                        continue;
                    }

                    string name = ComSafeExecutor.Execute(
                        operation: () => shape.Name,
                        defaultValue: () => string.Empty,
                        comName: $"Slide[{i}].Shapes[{j}].Name",
                        context: PptMode.Background,
                        module: CpModule.PowerPoint,
                        maxRetryAttempts: 1,
                        retryDelayMilliseconds: 200);
                    // Exact, case-sensitive match on either of the two button names; any other
                    // shape name, including the empty fallback for an unreadable name, is passed
                    // over.
                    if (name == "btnFendelixActivityCp2" || name == "btnFendelixActivity")
                    {
                        ComSafeExecutor.Execute(
                            operation: () => shape.Visible = state,
                            defaultValue: () => { },
                            comName: $"Slide[{i}].Shapes[{j}].Visible",
                            context: PptMode.Background,
                            module: CpModule.PowerPoint,
                            maxRetryAttempts: 1,
                            retryDelayMilliseconds: 200);
                        // Only the first matching shape on each slide is changed. For example, a
                        // slide carrying both names at shape indexes 2 and 5 only has shape 2 set.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets count of visible slides
        /// </summary> 
        /// <returns></returns>
        public static int GetSlidesCount(this Presentation presentation)
        {
            // A null presentation or unreadable slide list returns 0.
            Slides slides = ComSafeExecutor.Execute(
                operation: () => presentation.Slides,
                defaultValue: () => null,
                comName: "Presentation.Slides",
                context: PptMode.Background,
                module: CpModule.PowerPoint,
                maxRetryAttempts: 1,
                retryDelayMilliseconds: 200,
                validationStrategy: () => presentation != null);
            if (slides == null)
            {
                return 0;
            }

            int slidesCount = ComSafeExecutor.Execute(
                operation: () => slides.Count,
                defaultValue: () => 0,
                comName: "Slides.Count",
                context: PptMode.Background,
                module: CpModule.PowerPoint,
                maxRetryAttempts: 1,
                retryDelayMilliseconds: 200);
            // Counts slides that are explicitly not hidden and whose SlideID is not registered as
            // ignored. Example: 6 slides, one hidden, one whose hidden flag can't be read (falls
            // back to msoTrue) and one in the ignored list gives 3.
            int count = 0;
            for (int i = 1; i <= slidesCount; i++)
            {
                Slide slide = ComSafeExecutor.Execute(
                    operation: () => slides[i],
                    defaultValue: () => null,
                    comName: $"Slides[{i}]",
                    context: PptMode.Background,
                    module: CpModule.PowerPoint,
                    maxRetryAttempts: 1,
                    retryDelayMilliseconds: 200);
                if (slide == null)
                {
                    continue;
                }

                // The comparison is with msoFalse, so both hidden slides and slides whose flag
                // fails to read are left out of the count.
                if (ComSafeExecutor.Execute(
                    operation: () => slide.SlideShowTransition.Hidden,
                    defaultValue: () => MsoTriState.msoTrue,
                    comName: $"Slide[{i}].SlideShowTransition.Hidden",
                    context: PptMode.Background,
                    module: CpModule.PowerPoint,
                    maxRetryAttempts: 1,
                    retryDelayMilliseconds: 200) == MsoTriState.msoFalse)
                {
                    int slideId = ComSafeExecutor.Execute(
                        operation: () => slide.SlideID,
                        defaultValue: () => 0,
                        comName: $"Slide[{i}].SlideID",
                        context: PptMode.Background,
                        module: CpModule.PowerPoint,
                        maxRetryAttempts: 1,
                        retryDelayMilliseconds: 200);
                    // If SlideID can't be read, its fallback of 0 is what gets looked up in the
                    // ignored list.
                    if (!NavigationNotification.ContainsIgnoredSlide(slideId))
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Gets the slide index by activity
        /// </summary>
        public static int GetActivitySlideIndex(this Presentation presentation, string activityId)
        {
            // Finds the first slide whose activity button carries the given activity id. An empty
            // activityId or a null presentation fails validation, gives a null slide list, and
            // returns -1 without scanning.
            Slides slides = ComSafeExecutor.Execute(
                operation: () => presentation.Slides,
                defaultValue: () => null,
                comName: "Presentation.Slides",
                context: PptMode.Background,
                module: CpModule.PowerPoint,
                maxRetryAttempts: 1,
                retryDelayMilliseconds: 200,
                validationStrategy: () => presentation != null && !string.IsNullOrEmpty(activityId));
            if (slides == null)
            {
                return -1;
            }

            int slidesCount = ComSafeExecutor.Execute(
                operation: () => slides.Count,
                defaultValue: () => 0,
                comName: "Slides.Count",
                context: PptMode.Background,
                module: CpModule.PowerPoint,
                maxRetryAttempts: 1,
                retryDelayMilliseconds: 200);
            // Hidden slides are searched too, because this loop never reads
            // SlideShowTransition.Hidden.
            for (int i = 1; i <= slidesCount; i++)
            {
                Slide slide = ComSafeExecutor.Execute(
                    operation: () => slides[i],
                    defaultValue: () => null,
                    comName: $"Slides[{i}]",
                    context: PptMode.Background,
                    module: CpModule.PowerPoint,
                    maxRetryAttempts: 1,
                    retryDelayMilliseconds: 200);
                if (slide != null)
                {
                    // GetActivityButton and GetActivity are called directly rather than through
                    // ComSafeExecutor; a null from either one moves on to the next slide.
                    Shape shapeActivity = slide.GetActivityButton();
                    if (shapeActivity != null)
                    {
                        Activity activity = shapeActivity.GetActivity();
                        // Ordinal, case-sensitive id comparison. The first slide in collection
                        // order whose button activity matches wins, and any later slides with the
                        // same id are never examined.
                        if (activity != null && activity.ActivityBase.ActivityId == activityId)
                        {
                            int slideIndex = ComSafeExecutor.Execute(
                            operation: () => slide.SlideIndex,
                            defaultValue: () => -1,
                            comName: $"Slide[{i}].SlideIndex",
                            context: PptMode.Background,
                            module: CpModule.PowerPoint,
                            maxRetryAttempts: 1,
                            retryDelayMilliseconds: 200);
                            // Returns at once even if SlideIndex couldn't be read, in which case
                            // the caller gets -1 exactly as for no match. SlideIndex is 1-based,
                            // so a match on the third slide returns 3.
                            return slideIndex;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets the list of quizzes identifier
        /// </summary>
        /// <returns>List of the quiz activity identifiers</returns>
        public static List<string> GetQuizSummary(this Presentation presentation)
        {
            LogService.LogDebug(nameof(GetQuizSummary));
            // The list returned is never null: it stays empty when the presentation is null or its
            // slides can't be read.
            List<string> keyValuePairs = new();
            Slides slides = ComSafeExecutor.Execute(
                operation: () => presentation.Slides,
                defaultValue: () => null,
                comName: "Presentation.Slides",
                context: PptMode.Background,
                module: CpModule.PowerPoint,
                maxRetryAttempts: 1,
                retryDelayMilliseconds: 200,
                validationStrategy: () => presentation != null);
            if (slides == null)
            {
                return keyValuePairs;
            }

            int slidesCount = ComSafeExecutor.Execute(
                operation: () => slides.Count,
                defaultValue: () => 0,
                comName: "Slides.Count",
                context: PptMode.Background,
                module: CpModule.PowerPoint,
                maxRetryAttempts: 1,
                retryDelayMilliseconds: 200);

            // Slides are visited in order, hidden ones included, so ids come out in slide order.
            // Two slides that share an activity id both add it, giving a duplicate entry.
            for (int i = 1; i <= slidesCount; i++)
            {
                Slide slide = ComSafeExecutor.Execute(
                    operation: () => slides[i],
                    defaultValue: () => null,
                    comName: $"Slides[{i}]",
                    context: PptMode.Background,
                    module: CpModule.PowerPoint,
                    maxRetryAttempts: 1,
                    retryDelayMilliseconds: 200);
                if (slide != null)
                {
                    Shape shapeActivity = slide.GetActivityButton();
                    if (shapeActivity != null)
                    {
                        // A slide with no activity button, or whose GetActivity returns null, adds
                        // nothing.
                        Activity activity = shapeActivity.GetActivity();
                        // A button whose activity can't be read is skipped.
                        if (activity?.ActivityBase != null &&
                             string.IsNullOrEmpty(activity.ActivityBase.ActivityId) == false &&
                             activity.ActivityType == ActivityType.Quiz &&
                             activity.IsQuizMode == true)
                        {
                            ActivityBase activityBase = activity.ActivityBase;
                            // Both the activity's own type and the type on its ActivityBase must
                            // be Quiz before the id is added.
                            if (activityBase != null && activityBase.ActivityType == ActivityType.Quiz)
                            {
                                keyValuePairs.Add(activityBase.ActivityId);
                            }
                        }
                    }
                }
            }

            return keyValuePairs;
        }

        /// <summary>
        /// Gets the specified layout by name.
        /// </summary>
        /// <param name="layoutName"></param>
        public static CustomLayout GetCustomLayout(this Presentation presentation, string layoutName)
        {
            // Only the presentation's primary SlideMaster is searched. An empty layoutName or a
            // null presentation makes this null, so the method returns null.
            Master slideMaster = ComSafeExecutor.Execute(
                operation: () => presentation.SlideMaster,
                defaultValue: () => null,
                comName: "Presentation.SlideMaster",
                context: PptMode.Background,
                module: CpModule.PowerPoint,
                maxRetryAttempts: 1,
                retryDelayMilliseconds: 200,
                validationStrategy: () => presentation != null && !string.IsNullOrEmpty(layoutName));
            if (slideMaster == null)
            {
                return null;
            }

            CustomLayouts customLayouts = ComSafeExecutor.Execute(
                operation: () => slideMaster.CustomLayouts,
                defaultValue: () => null,
                comName: "SlideMaster.CustomLayouts",
                context: PptMode.Background,
                module: CpModule.PowerPoint,
                maxRetryAttempts: 1,
                retryDelayMilliseconds: 200);
            if (customLayouts == null)
            {
                return null;
            }

            int layoutsCount = ComSafeExecutor.Execute(
                operation: () => customLayouts.Count,
                defaultValue: () => 0,
                comName: "CustomLayouts.Count",
                context: PptMode.Background,
                module: CpModule.PowerPoint,
                maxRetryAttempts: 1,
                retryDelayMilliseconds: 200);
            // Layouts are checked in collection order from index 1, and an unreadable count of 0
            // falls straight through to the null return.
            for (int i = 1; i <= layoutsCount; i++)
            {
                CustomLayout customLayout = ComSafeExecutor.Execute(
                    operation: () => customLayouts[i],
                    defaultValue: () => null,
                    comName: $"CustomLayouts[{i}]",
                    context: PptMode.Background,
                    module: CpModule.PowerPoint,
                    maxRetryAttempts: 1,
                    retryDelayMilliseconds: 200);
                if (customLayout == null)
                {
                    continue;
                }

                string name = ComSafeExecutor.Execute(
                    operation: () => customLayout.Name,
                    defaultValue: () => string.Empty,
                    comName: $"CustomLayouts[{i}].Name",
                    context: PptMode.Background,
                    module: CpModule.PowerPoint,
                    maxRetryAttempts: 1,
                    retryDelayMilliseconds: 200);
                // Exact, case-sensitive name match, and the first layout in order with that name
                // is returned. A layout whose name can't be read falls back to an empty string,
                // which never matches, because an empty layoutName already fails validation.
                if (name == layoutName)
                {
                    return customLayout;
                }
            }

            return null;
        }
    }
}
