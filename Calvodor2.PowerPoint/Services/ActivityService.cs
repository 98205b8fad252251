/*
 * Puts activity buttons onto slides and keeps them up to date. InsertActivity finds the target
 * slide and refuses in three cases: the slide already has a button, a basic-plan user has reached
 * the button quota, or a non-Pro user asks for an AI-generated type. Otherwise it builds a default
 * activity, presets answers from an AI quiz slide, applies the user's play options, and inserts an
 * image shape that carries the activity data. UpdateActivity rewrites an existing button's data.
 * When the image must change, it either replaces the shape at once through SwapShape or, for the
 * slide on screen during a slide show, queues the new data in the shared
 * PresentationStatus.SwapShapes table. RegisterWebview must run before the quota notice can post
 * its upgrade message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Services.Interfaces;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;

namespace Calvodor2.PowerPoint.Services;

internal class ActivityService : IActivityService
{
    #region Variables

    /// <summary>
    /// Base button height in points, scaled below by the master height over 959.976 to place a new
    /// button vertically.
    /// </summary>
    private static readonly float ButtonHeight = 45;
    private static float ImageWidth = 1002;
    private static float ImageHeight = 258;

    /// <summary>
    /// Captured once at construction and used to reach the active presentation.
    /// </summary>
    private Application _application;
    private IMessageBoxService _messageBoxService;
    private ICalvoDorService _calvoDorService;
    private IConfigService _configService;
    private IShowWebViewService _webViewService;

    #endregion

    #region Properties

    /// <summary>
    /// Duplicate-free list of slide IDs that have been given a button, kept by AddToSlidesList and
    /// RemoveFromSlidesList.
    /// </summary>
    public List<int> Slides { get; set; }

    #endregion

    #region Constructor

    public ActivityService(IMessageBoxService messageBoxService, ICalvoDorService calvoDorService, IConfigService configService)
    {
        LogService.LogDebug("Ctor: ActivityService()");
        _application = Globals.ThisAddIn.Application;
        _messageBoxService = messageBoxService;
        _calvoDorService = calvoDorService;
        _configService = configService;
        Slides = new List<int>();
    }

    #endregion

    #region Activity Methods

    /// <summary>
    /// Insert the activity with default options.
    /// </summary>
    public (bool, bool) InsertActivity(ActivityType type, bool isDuringSlideShow)
    {
        // In a slide show the target is the slide on screen; otherwise the slide index from the
        // editing window, where -1 means no slide, and the method returns (false, false).
        int index;
        if (isDuringSlideShow)
        {
            index = PowerpointUtility.GetActiveSlideShowWindow().View.Slide.SlideIndex;
        }
        else
        {
            index = PowerpointUtility.GetCurrentSlideIdx();
        }
        if (index == -1) return (false, false);

        var presentation = _application.ActivePresentation;
        var slide = presentation.Slides[index];
        foreach (Shape shape in slide.Shapes)
        {
            // A slide may hold only one activity button, and either of the two shape names counts,
            // so older buttons also block a new one.
            if (shape.Name == "btnFendelixActivityCp2" || shape.Name == "btnFendelixActivity")
            {
                _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.one_activity_btn"), AlertDialogIcon.Warning, PowerpointUtility.GetDocumentWindowHandler());
                LogService.LogInfo("One activity button warning dialog pops up", true);
                return (false, false);
            }
        }

        // The quota check comes after the per-slide check, so the upgrade notice is shown only
        // when the slide itself could take a button.
        if (ShowNotificationIfBasicUser(presentation))
        {
            return (false, false);
        }

        var config = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig();
        // When UserInfo or User is null, neither the quota nor the AI restriction applies. The
        // (false, true) result is the only case whose second value is true, and it tells the
        // caller that an AI-generated type was refused for a non-Pro user.
        if (config.UserInfo?.User != null && !config.UserInfo.User.IsOnPro)
        {
            if (type == ActivityType.GenerateQuestionAIMCQ || type == ActivityType.GenerateQuestionAIWC || type == ActivityType.GenerateQuestionAIFIB)
            {
                return (false, true);
            }
        }

        // Starts from the type's default activity; the steps below only overwrite chosen settings
        // on it.
        var activity = Activity.GetActivity(type);

        if (type == ActivityType.MultipleChoice || type == ActivityType.GenerateQuestionAIMCQ
            || type == ActivityType.FillinBlanks || type == ActivityType.GenerateQuestionAIFIB)
        {
            // Presetting answers only applies to the multiple-choice and fill-in-the-blank types,
            // and only when the AI quiz slide's question is of the same kind.
            if (slide.IsAiQuizSlide())
            {
                var quizData = slide.GetAiQuizSlideMetadata();
                // The pattern match requires both a multiple-choice quiz and a multiple-choice
                // activity, so a quiz of the other kind leaves the default choices untouched.
                if (quizData.QuestionType == QuestionType.MultipleChoiceQuiz && activity.ActivityBase is MultipleChoiceActivity mcActivity)
                {
                    try
                    {
                        // The choice list is rebuilt to match the quiz's option count. With 3
                        // options it becomes the first three translated letters. Both are built
                        // before the defaults are cleared, so a bad answer leaves them as they were.
                        var choices = GetChoices(quizData.Options.Count);
                        var correctAnswer = ConvertNumberToChar(quizData.Answer, quizData.Options.Count);
                        mcActivity.McChoices.Clear();
                        mcActivity.McChoices.AddRange(choices);
                        mcActivity.McCorrectAnswers.Add(correctAnswer);
                        mcActivity.HasCorrectAnswers = true;

                    }
                    catch (Exception ex)
                    {
                        LogService.LogDebug(ex.ToString());
                    }
                }
                else if (quizData.QuestionType == QuestionType.FillInTheBlanks && activity.ActivityBase is FillinBlanksActivity fibActivity)
                {
                    // Splits on commas and on the word "and". For example, "red, blue and
                    // green" gives three blanks. Each piece is trimmed, and empty pieces are
                    // dropped.
                    var answers = quizData.Answer.Split(new string[] { ",", " and " }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(a => a.Trim()).Where(a => a.Length > 0).ToArray();
                    fibActivity.NumberOfBlanks = answers.Length;

                    // Each blank gets one accepted answer, stored as a one-item list serialized by
                    // ActivityManager and appended to whatever CorrectAnswers already holds.
                    foreach (var answer in answers)
                    {
                        var items = new List<string>() { answer };
                        var json = ActivityManager.Instance.ToJson(items);
                        fibActivity.CorrectAnswers.Add(json);
                    }
                }
            }
        }

        // Play options are optional at every level of the chain; without them the activity keeps
        // its defaults.
        var playOption = _configService.GetConfig().UserInfo?.User?.UserPreferences?.PlayOptions;

        if (playOption != null)
        {
            activity.ActivityBase.StartWithSlide = playOption.StartWithSlide;
            activity.ActivityBase.CanMinimize = playOption.AutoMinimize;

            // Only a positive countdown turns the countdown on, so zero or a negative value leaves
            // the defaults as they were.
            if (playOption.CountDown > 0)
            {
                activity.ActivityBase.CanCountDown = true;
                activity.ActivityBase.CountDown = playOption.CountDown;
            }
        }

        // The image file is chosen from the type, the activity ID, and the locked and quiz-mode
        // flags, so a change to any of these can need a different picture.
        var activityImage = ActivityManager.Instance.GetImageFullPath(activity.ActivityType, activity.ActivityBase.ActivityId, activity.IsLocked, activity.IsQuizMode);

        // Shape insertion is bracketed by ProtectPlaceHolder(true) and (false); the same pairing
        // is used in SwapShape.
        slide.ProtectPlaceHolder(true);

        var presentationWidth = slide.Master.Width;
        var presentationHeight = slide.Master.Height;
        // Width scales with the master width. For a 960-point-wide master the button is about 175
        // points wide and, when centred, its left edge is about 392.5.
        var buttonWidth = 174.96f * (presentationWidth / 959.976f);
        var buttonLeft = presentationWidth / 2 - buttonWidth / 2;

        if (isDuringSlideShow)
        {
            // During a show the button moves right instead of being centred. With a 960-point
            // master and a 175-point button: 960/1.2 − 175/1.2 ≈ 800 − 145.8 = 654.2.
            buttonLeft = presentationWidth / 1.2f - buttonWidth / 1.2f;
        }

        // This first top is only a placement estimate. For a 540-point-tall master: 45 × 540 /
        // 959.976 ≈ 25.3, times 2.5 ≈ 63.3, so top ≈ 476.7.
        var buttonTop = presentationHeight - 2.5f * (ButtonHeight * (presentationHeight / 959.976f));

        var activityShape = slide.InsertShape(activityImage, buttonLeft, buttonTop, buttonWidth);
        activityShape.Name = "btnFendelixActivityCp2";
        activityShape.Width = buttonWidth;
        // After the width is fixed, the top is recomputed from the shape's actual height, leaving
        // a gap of one and a half button heights below it.
        activityShape.Top = presentationHeight - 2.5f * activityShape.Height;

        // Writes the activity data into the shape; UpdateActivity later reads it back through
        // GetActivity.
        activityShape.InsertActivity(activity);

        slide.ProtectPlaceHolder(false);

        if (!isDuringSlideShow)
        {
            // Selection is done only in editing, so the show window's focus is left alone.
            activityShape.Select();
        }

        // The slide's ID is recorded rather than its index, so the entry stays valid when slides
        // are reordered.
        AddToSlidesList(slide.SlideID);

        return (true, false);
    }

    /// <summary>
    /// Returns true whenever a non-Pro user already has five or more buttons in the presentation,
    /// whether or not they accept the upgrade prompt. Accepting posts a contact request through
    /// _webViewService, which is set only by RegisterWebview.
    /// </summary>
    private bool ShowNotificationIfBasicUser(Presentation presentation)
    {
        LogService.LogDebug("ShowNotificationIfBasicUser");
        var config = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig();
        if (config.UserInfo?.User != null && !config.UserInfo.User.IsOnPro && PowerpointUtility.CountButtons(presentation) >= 5)
        {
            LogService.LogInfo("Only add 5 activity buttons warning dialog pops up", true);
            var result = _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_new.basic_plan_btn_warning"), AlertDialogIcon.Upgrade, PowerpointUtility.GetDocumentWindowHandler());
            if (result)
            {
                var payLoad = new RootPayload() { Type = PayloadStatus.Contact, Data = ActivityManager.Instance.ToJson("quota_activity_button") };
                _webViewService.PostWebMessage(payLoad, true);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Updates the activity image.
    /// </summary>
    public void UpdateActivity(Activity activity, Slide s = null, bool changeImage = false, bool isSubmissionClosed = false)
    {
        // With no slide given, the current editing slide is used; when there is none, nothing is
        // updated.
        if (s == null)
        {
            var index = PowerpointUtility.GetCurrentSlideIdx();
            if (index == -1 && s != null)
            {
                index = s.SlideIndex;
            }
            if (index == -1)
            {
                return;
            }
            s = _application.ActivePresentation.Slides[index];
        }

        try
        {
            var activeShape = s.GetActivityButton();
            // For an activity carried over from the older format, the image change is forced only
            // when the stored and new IDs are equal and empty. Since the IDs are equal at that
            // point, both must be null or both empty.
            if (!changeImage && activity.IsMappedFromCp1)
            {
                //Check id if id dummy id then do not remove metadata.
                var existingActivity = activeShape.GetActivity();
                if (existingActivity.ActivityBase.ActivityId == activity.ActivityBase.ActivityId)
                {
                    changeImage = string.IsNullOrEmpty(existingActivity.ActivityBase.ActivityId) || string.IsNullOrEmpty(activity.ActivityBase.ActivityId);
                }
            }

            var activityImage = ActivityManager.Instance.GetImageFullPath(activity.ActivityType, activity.ActivityBase.ActivityId, activity.IsLocked, activity.IsQuizMode);
            // Without an image change, only the activity data on the existing shape is rewritten,
            // in the else branch below.
            if (changeImage)
            {
                if (activity.IsMappedFromCp1)
                {
                    activeShape.RemoveCp1MetaData();
                    activity.IsMappedFromCp1 = false;
                }

                // The shape is swapped only when quiz mode differs from what the shape stores, or
                // when submission is being closed.
                if (activeShape.GetActivity().IsQuizMode != activity.IsQuizMode || isSubmissionClosed)
                {
                    if (PresentationStatus.IsInSlideShow)
                    {
                        // Reads the ID of the slide now on screen, with one retry after 200 ms as
                        // passed. A failed read yields -1, which sends the call to the
                        // immediate-swap branch below.
                        var slideShowSlideID = ComSafeExecutor.Execute(
                            () => Globals.ThisAddIn.Application.ActivePresentation.SlideShowWindow.View.Slide.SlideID,
                            () => -1,
                            "ActivityService.UpdateActivity.GetCurrentSlideShowSlideID",
                            PptMode.Slideshow,
                            CpModule.Tasks,
                            retryCount: 1,
                            delayMs: 200,
                            additionalValidityCheck: () => Globals.ThisAddIn?.Application?.ActivePresentation?.SlideShowWindow?.View?.Slide != null);

                        // The slide on screen is not replaced while showing. Its new shape data is
                        // queued in SwapShapes under the presentation's full name and the slide
                        // ID, replacing any earlier entry, and only the data on the current shape
                        // is rewritten now.
                        if (s.SlideID == slideShowSlideID)
                        {
                            var data = new SwapShapeData { ActiveShape = activeShape, Activity = activity, ActivityImage = activityImage };

                            var presentationFileName = PptComSafe.GetActivePresentationFullNameSafe();
                            if (presentationFileName != null && PresentationStatus.SwapShapes.ContainsKey(presentationFileName))
                            {
                                var slideShapes = PresentationStatus.SwapShapes[presentationFileName];
                                if (slideShapes.ContainsKey(s.SlideID))
                                {
                                    slideShapes[s.SlideID] = data;
                                }
                                else
                                {
                                    slideShapes.Add(s.SlideID, data);
                                }
                            }
                            else
                            {
                                var slideShapes = new Dictionary<int, SwapShapeData>();
                                slideShapes.Add(s.SlideID, data);
                                // presentationFileName may be null here, and the dictionary does
                                // not accept a null key: then no swap is queued, but the data is
                                // still rewritten below.
                                if (presentationFileName != null)
                                {
                                    PresentationStatus.SwapShapes.Add(presentationFileName, slideShapes);
                                }
                            }

                            activeShape.InsertActivity(activity);
                        }
                        else
                        {
                            // For a slide that is not on screen, any queued swap for it is dropped
                            // first, so a stale entry cannot later override the immediate swap.
                            var presentationFileName = PptComSafe.GetActivePresentationFullNameSafe();
                            if (presentationFileName != null && PresentationStatus.SwapShapes.ContainsKey(presentationFileName))
                            {
                                var slideShapes = PresentationStatus.SwapShapes[presentationFileName];
                                if (slideShapes.ContainsKey(s.SlideID))
                                {
                                    slideShapes.Remove(s.SlideID);
                                }
                            }
                            SwapShape(s, activeShape, activity, activityImage);
                        }
                        return;
                    }

                    // Outside a slide show the shape is always replaced at once.
                    SwapShape(s, activeShape, activity, activityImage);
                }
            }
            else
            {
                activeShape.InsertActivity(activity);
            }
        }
        catch (Exception ex)
        {
            LogService.LogError("Unable to update the activity button.", ex, nameof(UpdateActivity), PptMode.Editing, CpModule.Tasks);
        }
    }

    /// <summary>
    /// The new shape is created at the old one's position and width and filled with the activity
    /// before the old shape is deleted, so a failure during insertion leaves the old button in
    /// place.
    /// </summary>
    public void SwapShape(Slide slide, Shape activeShape, Activity activity, string activityImage)
    {
        try
        {
            slide.ProtectPlaceHolder(true);
            var shape = slide.InsertShape(activityImage, activeShape.Left, activeShape.Top, activeShape.Width);
            shape.Name = "btnFendelixActivityCp2";
            shape.Width = activeShape.Width;
            shape.InsertActivity(activity);

            activeShape.Delete();

            if (PresentationStatus.IsInSlideShow)
            {
                // During a show the replacement is inserted hidden.
                shape.Visible = MsoTriState.msoFalse;
            }
        }
        catch (COMException ex)
        {
            LogService.LogDebug(ex.ToString());
        }
        catch (Exception ex)
        {
            LogService.LogError("Unable to change activity button image.", ex,
                nameof(SwapShape),
                PptMode.Editing,
                CpModule.Tasks,
                new
                {
                    ActivityImage = activityImage,
                    PresentationStatus.IsInSlideShow
                });
        }
        finally
        {
            slide.ProtectPlaceHolder(false);
        }
    }

    #endregion

    public void AddToSlidesList(int slideID)
    {
        if (!Slides.Contains(slideID))
        {
            Slides.Add(slideID);
        }
    }

    public void RemoveFromSlidesList(int slideID)
    {
        if (Slides.Contains(slideID))
        {
            Slides.Remove(slideID);
        }
    }

    /// <summary>
    /// Fills activities from the presentation itself through its PopulateActivities extension,
    /// called with msoTrue.
    /// </summary>
    public void PopulateSlidesList(string guid, Presentation pres)
    {
        pres.PopulateActivities(MsoTriState.msoTrue);
    }

    /// <summary>
    /// Registers the webview after first execution of export pdf.
    /// </summary>
    /// <param name="webViewService">The Webview</param>
    public void RegisterWebview(IShowWebViewService webViewService)
    {
        _webViewService = webViewService;
    }

    /// <summary>
    /// Takes the first character of each of eight translated choice labels and returns the first
    /// totalCount. For example, 3 gives the first three letters, and 0 or a negative count gives an
    /// empty list. A count above eight, or an empty translation, throws.
    /// </summary>
    public List<string> GetChoices(int totalCount)
    {
        var choices = new List<string>();
        var choiceCharArray = new[] 
        {
            TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_a")[0], 
            TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_b")[0], 
            TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_c")[0], 
            TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_d")[0], 
            TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_e")[0], 
            TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_f")[0], 
            TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_g")[0], 
            TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_h")[0] 
        };

        for (int i = 0; i < totalCount; i++)
        {
            choices.Add(choiceCharArray[i].ToString());
        }

        return choices;
    }

    /// <summary>
    /// The answer is a zero-based index into the translated choices: "0" gives the first ("A" in
    /// English) and "2" the third ("C"). Text that isn't a number, or an index outside the options,
    /// throws.
    /// </summary>
    private string ConvertNumberToChar(string answer, int count)
    {
        var choices = GetChoices(count);

        var number = int.Parse(answer);
        return choices[number];
    }
}
