/*
 * Drives the activity task pane for one slide. Messages sent on the panel's token tell it which
 * view to show: the activity picker, the draggable objects editor, one settings control per
 * activity type, or a Pro upgrade prompt for paid types when the user lacks Pro. Each activity
 * message builds a fresh view model for the chosen control and stores it in the panel view model's
 * ActivityViewModel. Multiple choice is the exception: its view model is reused while the slide id
 * stays the same. Language change messages re-translate the title and Pro texts for whichever view
 * is showing and reapply the text direction.
 */
using CalvoDor2.Controls.ViewModel.Activities;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.ViewModel;
using CalvoDor2.Core.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Calvodor2.Logging;
using CalvoDor2.Controls.View.UserControls.Activities;
using Microsoft.Web.WebView2.Core;

namespace CalvoDor2.Controls.View.UserControls
{
    /// <summary>
    /// Interaction logic for ActivityPanelControl.xaml
    /// </summary>
    public partial class ActivityPanelControl : UserControl, IDisposable
    {
        /// <summary>
        /// Activity whose ActivityUpdated event this panel is subscribed to. It is swapped at the
        /// end of each activity message, so only one activity is observed at a time.
        /// </summary>
        private Activity _currentActivity;
        /// <summary>
        /// Handle of the parent window found at construction, later passed to SetAsDefault as its
        /// owner.
        /// </summary>
        private IntPtr owner = IntPtr.Zero;
        /// <summary>
        /// Handle supplied by the caller, handed to the multiple choice and fill in the blanks view
        /// models.
        /// </summary>
        private IntPtr _handle;
        /// <summary>
        /// Type of the last activity message, so a language change retitles the view it shows,
        /// a Pro upgrade prompt included.
        /// </summary>
        private ActivityType _shownType;

        /// <summary>
        /// Registers for activity messages only under the given token, so each panel reacts only to
        /// messages sent with its own token; language messages are taken without a token. The view
        /// model is read from DataContext right after InitializeComponent, so the XAML must set it.
        /// The token is copied onto it and later passed to child view models.
        /// </summary>
        public ActivityPanelControl(IShowWebViewService showWebViewService, IShowWebViewService tutorialWebviewService, string token,IntPtr handle)
        {
            LogService.LogDebug("Ctor: ActivityPanelControl(): " + token);
            InitializeComponent();
            Messenger.Default.Register<ActivityControlMessage>(this,token, OnActivityPanelControlMessageReceived);
            Messenger.Default.Register<UpdateLocalizationMessage>(this, OnLanguageChangeMessageReceived);
            var viewmodel = DataContext as ActivityPanelControlViewModel;
            viewmodel.RegisterWebviewService(showWebViewService, tutorialWebviewService);
            viewmodel.Token = token;
            owner = WindowHelper.GetCurrentParent().Handle;
            _handle = handle;
            // Text direction is applied once the control is loaded and again on every language
            // change.
            Loaded += ActivityPanelControl_Loaded;
        }

        private void ActivityPanelControl_Loaded(object sender, RoutedEventArgs e)
        {
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Retitles the panel for the new language. The switch handles the shown activity type
        /// first; the draggable and picker checks run after it, so their titles win when either
        /// view is visible.
        /// </summary>
        private void OnLanguageChangeMessageReceived(UpdateLocalizationMessage obj)
        {
            var viewmodel = DataContext as ActivityPanelControlViewModel;
            if (viewmodel == null)
                return;

            // ProText shows the activate label when the user is on Pro or has tried it, and the
            // try-Pro label otherwise.
            var localUserInfo = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig().UserInfo?.User;

            switch (_shownType)
            {
                case ActivityType.MultipleChoice:
                    viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_mc");
                    // Multiple choice also re-registers its control's events after the language
                    // switch.
                    mcActivityControl.RegisterEvent();
                    break;
                case ActivityType.ShortAnswer:
                    viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_sa");
                    break;
                case ActivityType.WordCloud:
                    viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_wc");
                    break;
                case ActivityType.SlideDrawing:
                    viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_sd");
                    break;
                case ActivityType.ImageUpload:
                    viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_iu");
                    break;
                case ActivityType.AudioRecord:
                    viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_ar");
                    viewmodel.Text = TranslationHelper.Translate("lang_taskpane_tutorial.lbl_pro_audio_record");
                    viewmodel.ProText =
                        localUserInfo.IsOnPro || localUserInfo.HasTried ? TranslationHelper.Translate("lang_ribbon.lbl_activate") : TranslationHelper.Translate("lang_new.lbl_try_pro");
                    break;
                case ActivityType.VideoUpload:
                    viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_vu");
                    viewmodel.Text = TranslationHelper.Translate("lang_taskpane_tutorial.lbl_pro_video_record");
                    viewmodel.ProText =
                        localUserInfo.IsOnPro || localUserInfo.HasTried ? TranslationHelper.Translate("lang_ribbon.lbl_activate") : TranslationHelper.Translate("lang_new.lbl_try_pro");

                    break;
                case ActivityType.FillinBlanks:
                    viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_fib");
                    viewmodel.Text = TranslationHelper.Translate("lang_taskpane_tutorial.lbl_pro_fill_in_the_blanks");
                    viewmodel.ProText =
                        localUserInfo.IsOnPro || localUserInfo.HasTried ? TranslationHelper.Translate("lang_ribbon.lbl_activate") : TranslationHelper.Translate("lang_new.lbl_try_pro");
                    break;
            }

            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            if (draggableObject.Visibility == Visibility.Visible)
            {
                viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_draggable_objects");
                var viewModel = draggableObject.DataContext as DraggableObjectsControlViewModel;
                // Assigning Count to itself runs its setter again with the same value, so whatever
                // the setter updates is redone under the new language.
                viewModel.Count = viewModel.Count;
            }
            if (selectActivity.Visibility == Visibility.Visible)
            {
                viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_add_activity");
            }
        }

        /// <summary>
        /// Slide id whose multiple choice view model is currently loaded; 0 means none. Every other
        /// path resets it, so a later multiple choice message always builds a new view model.
        /// </summary>
        private int _currentSlideId;
        /// <summary>
        /// Switches the pane to the view described by the message. Every call first clears the view
        /// model's visibility flags and restores the footer and option grids, so each message
        /// starts from the same layout before a branch shows its own control.
        /// </summary>
        void OnActivityPanelControlMessageReceived(ActivityControlMessage obj)
        {
            var viewmodel = DataContext as ActivityPanelControlViewModel;
            if (viewmodel == null)
            {
                LogService.LogDebug("[TaskPaneBlankDebug] ActivityPanelControl message received but ViewModel is null");
                return;
            }
            viewmodel.ClearVisible();
            _shownType = obj.Type;

            footer.Visibility = Visibility.Visible;
            footer.IsShowActivityFooter = true;
            footer.IsShowDraggableFooter = false;

            playOptionsGrid.Visibility = Visibility.Visible;
            responseButtonGrid.Visibility = Visibility.Visible;
            // Type None means the pane shows either the draggable objects editor or the activity
            // picker. This path returns before the activity id copy and event hookup at the end of
            // the method.
            if (obj.Type == ActivityType.None)
            {
                _currentSlideId = 0;
                viewmodel.IsRootVisible = false;
                viewmodel.ShowProLabel = false;
                
                selectActivity.Visibility = Visibility.Collapsed;
                draggableObject.Visibility = Visibility.Collapsed;

                if (obj.IsDraggable)
                {
                    LogService.LogDebug("[TaskPaneBlankDebug] ActivityPanelControl switching to DRAGGABLE OBJECTS view");
                    draggableObject.Visibility = Visibility.Visible;
                      footer.IsShowActivityFooter = false;
                      footer.IsShowDraggableFooter = true;

                    viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_draggable_objects");
                    viewmodel.ShowTutorialButton = true;
                    viewmodel.VideoId = "draggable_objects";
                    var viewModel = draggableObject.DataContext as DraggableObjectsControlViewModel;
                    viewModel.Token = viewmodel.Token;
                    // Basic mode for the draggable editor is the inverse of the message's IsPro
                    // flag.
                    viewModel.IsBasic = !obj.IsPro;
                    viewModel.Set(obj.DraggableMetadata);
                    
                }
                else
                {
                    LogService.LogDebug("[TaskPaneBlankDebug] ActivityPanelControl switching to SELECT ACTIVITY view");
                    selectActivity.Visibility = Visibility.Visible;
                    viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_add_activity");
                    var viewModel = selectActivity.DataContext as SelectActivityControlViewModel;
                    viewModel.Token = viewmodel.Token;
                    // The picker is enabled exactly when the message's IsPro is true.
                    viewModel.IsEnabled = obj.IsPro;
                }
                return;
            }

            LogService.LogDebug($"[TaskPaneBlankDebug] ActivityPanelControl switching to ACTIVITY view: {obj.Type}");
            viewmodel.IsRootVisible = true;
            viewmodel.ShowTutorialButton = true;
            var localUserInfo = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig().UserInfo.User;
            if (obj.Type == ActivityType.MultipleChoice)
            {
                viewmodel.MultipleChoiceControlVisible = true;
                viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_mc");
                viewmodel.VideoId = "multiple_choice";

                // Example: two messages for slide 12 in a row reuse the existing view model and
                // only reinitialize it with the new activity. A short answer message in between
                // resets the slide id to 0, so the next slide 12 message builds a new one.
                var isNew = true;
                if (_currentSlideId == obj.CurrentSlideId)
                {
                    isNew = false;
                }

                if (isNew)
                {
                    _currentSlideId = obj.CurrentSlideId;
                    var mcuserControlViewModel = new MultipleChoiceUserControlViewModel(obj.Activity, obj.IsPro, viewmodel.ShowWebViewService, _handle);
                    mcActivityControl.DataContext = mcuserControlViewModel;
                    viewmodel.ActivityViewModel = mcuserControlViewModel;
                    mcuserControlViewModel.Refresh();
                    // RegisterEvent runs after the new DataContext is set, so the control hooks up
                    // the new view model.
                    mcActivityControl.RegisterEvent();
                }
                else
                {
                    if(mcActivityControl.DataContext is MultipleChoiceUserControlViewModel viewModel)
                    {
                        viewModel.ReInitialize(obj.Activity);
                        // After ReInitialize, the incoming activity id is written to both the
                        // Activity and the ActivityBase of the reused view model.
                        viewModel.Activity.ActivityId = obj.Activity.ActivityBase.ActivityId;
                        viewModel.ActivityBase.ActivityId = obj.Activity.ActivityBase.ActivityId;
                    }
                }

            }
            else if (obj.Type == ActivityType.ShortAnswer)
            {
                _currentSlideId = 0;
                viewmodel.ShortAnswerControlVisible = true;
                viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_sa");
                viewmodel.VideoId = "short_answer";
                var saActivityControlViewModel = new ShortAnswerUserControlViewModel(obj.Activity);
                saActivityControl.DataContext = saActivityControlViewModel;
                viewmodel.ActivityViewModel = saActivityControlViewModel;
                saActivityControlViewModel.Refresh();
            }
            else if (obj.Type == ActivityType.WordCloud)
            {
                _currentSlideId = 0;
                viewmodel.WordCloudControlVisible = true;
                viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_wc");
                viewmodel.VideoId = "word_cloud";
                var wcActivityControlViewModel = new WordCloudUserControlViewModel(obj.Activity);
                wcActivityControl.DataContext = wcActivityControlViewModel;
                viewmodel.ActivityViewModel = wcActivityControlViewModel;
                wcActivityControlViewModel.Refresh();
            }
            else if (obj.Type == ActivityType.SlideDrawing)
            {
                _currentSlideId = 0;
                viewmodel.SlideDrawingControlVisible = true;
                viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_sd");
                viewmodel.VideoId = "slide_drawing";
                var sdActivityControlViewModel = new SlideDrawingUserControlViewModel(obj.Activity);
                sdActivityControl.DataContext = sdActivityControlViewModel;
                viewmodel.ActivityViewModel = sdActivityControlViewModel;
                sdActivityControlViewModel.Refresh();
            }
            else if (obj.Type == ActivityType.ImageUpload)
            {
                _currentSlideId = 0;
                viewmodel.ImageUploadControlVisible = true;
                viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_iu");
                viewmodel.VideoId = "image_upload";
                var imActivityControlViewModel = new ImageUploadUserControlViewModel(obj.Activity);
                imActivityControl.DataContext = imActivityControlViewModel;
                viewmodel.ActivityViewModel = imActivityControlViewModel;
                imActivityControlViewModel.Refresh();
            }
            else if (obj.Type == ActivityType.AudioRecord)
            {
                _currentSlideId = 0;

                viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_ar");
                viewmodel.VideoId = "audio_record";

                // Without Pro, the pane shows the upgrade prompt with its thumbnail and text
                // instead of the recorder settings, hides the footer and option grids, and returns
                // early. ActivityViewModel, the activity id and the ActivityUpdated subscription
                // are left as the previous message set them.
                if (!obj.IsPro)
                {
                    viewmodel.ShowTutorialButton = false;
                    viewmodel.ShowProLabel = true;
                    viewmodel.ProTutorialUserControlVisible = true;
                    viewmodel.TrialId = "pro_activity_ar";
                    viewmodel.Text = TranslationHelper.Translate("lang_taskpane_tutorial.lbl_pro_audio_record");
                    // This branch is reached only for users without Pro, so the label depends on
                    // HasTried alone: activate if a trial was used, otherwise try Pro.
                    viewmodel.ProText =
                        localUserInfo.HasTried ? TranslationHelper.Translate("lang_ribbon.lbl_activate") : TranslationHelper.Translate("lang_new.lbl_try_pro");
                    viewmodel.ImageSource = "/CalvoDor2.Controls;component/Resources/audio_record_thumb.jpg";
                    footer.Visibility = Visibility.Collapsed;
                    playOptionsGrid.Visibility = Visibility.Collapsed;
                    responseButtonGrid.Visibility = Visibility.Collapsed;
                    return;
                }
                viewmodel.AudioRecordControlVisible = true;
                var arActivityControlViewModel = new AudioRecordUserControlViewModel(obj.Activity);
                arActivityControl.DataContext = arActivityControlViewModel;
                viewmodel.ActivityViewModel = arActivityControlViewModel;
                arActivityControlViewModel.Refresh();

            }
            else if (obj.Type == ActivityType.VideoUpload)
            {
                _currentSlideId = 0;

                viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_vu");
                viewmodel.VideoId = "video_upload";

                // Same upgrade prompt path as audio record, with video upload's trial id, text and
                // thumbnail.
                if (!obj.IsPro)
                {
                    viewmodel.ShowTutorialButton = false;
                    viewmodel.ShowProLabel = true;
                    viewmodel.ProTutorialUserControlVisible = true;
                    viewmodel.TrialId = "pro_activity_vu";
                    viewmodel.Text = TranslationHelper.Translate("lang_taskpane_tutorial.lbl_pro_video_record");
                    viewmodel.ProText =
                        localUserInfo.HasTried ? TranslationHelper.Translate("lang_ribbon.lbl_activate") : TranslationHelper.Translate("lang_new.lbl_try_pro");
                    viewmodel.ImageSource = "/CalvoDor2.Controls;component/Resources/video_upload_thumb.jpg";
                    footer.Visibility = Visibility.Collapsed;
                    playOptionsGrid.Visibility = Visibility.Collapsed;
                    responseButtonGrid.Visibility = Visibility.Collapsed;

                    return;
                }

                viewmodel.VideoRecordControlVisible = true;
                var vrActivityControlViewModel = new VideoRecordUserControlViewModel(obj.Activity);
                vrActivityControl.DataContext = vrActivityControlViewModel;
                viewmodel.ActivityViewModel = vrActivityControlViewModel;
                vrActivityControlViewModel.Refresh();
            }
            else if (obj.Type == ActivityType.FillinBlanks)
            {
                _currentSlideId = 0;

                viewmodel.Title = TranslationHelper.Translate("lang_activity_common.lbl_fib");
                viewmodel.VideoId = "fill_blanks";

                // Same upgrade prompt path again, for fill in the blanks.
                if (!obj.IsPro)
                {
                    viewmodel.ShowTutorialButton = false;
                    viewmodel.ShowProLabel = true;
                    viewmodel.ProTutorialUserControlVisible = true;
                    viewmodel.TrialId = "pro_activity_fib";
                    viewmodel.Text = TranslationHelper.Translate("lang_taskpane_tutorial.lbl_pro_fill_in_the_blanks");
                    viewmodel.ProText =
                        localUserInfo.HasTried ? TranslationHelper.Translate("lang_ribbon.lbl_activate") : TranslationHelper.Translate("lang_new.lbl_try_pro");
                    viewmodel.ImageSource = "/CalvoDor2.Controls;component/Resources/fill_blanks_thumb.jpg";
                    footer.Visibility = Visibility.Collapsed;
                    playOptionsGrid.Visibility = Visibility.Collapsed;
                    responseButtonGrid.Visibility = Visibility.Collapsed;

                    return;
                }
                viewmodel.FillinBlanksControlVisible = true;
                // Fill in the blanks also receives the caller's handle.
                var fbActivityControlViewModel = new FillinBlanksUserControlViewModel(obj.Activity, _handle);
                fbActivityControl.DataContext = fbActivityControlViewModel;
                viewmodel.ActivityViewModel = fbActivityControlViewModel;
                fbActivityControlViewModel.Refresh();
            }
            // Copies the message's activity id onto the view model the branch above just set, then
            // mirrors it onto the panel view model.
            viewmodel.ActivityViewModel.ActivityBase.ActivityId = obj.Activity.ActivityBase.ActivityId;
            viewmodel.ActivityId = viewmodel.ActivityViewModel.ActivityBase.ActivityId;
            // Unsubscribes from the previous activity before subscribing to the new one. Updates
            // from an activity no longer shown then stop reaching this panel, and a repeated
            // message for the same activity object does not stack handlers.
            if (_currentActivity != null)
                _currentActivity.ActivityUpdated -= ActivityUpdated;
            _currentActivity = obj.Activity;
            _currentActivity.ActivityUpdated += ActivityUpdated;
        }

        /// <summary>
        /// On deletion, re-reads the activity id from the current activity view model's
        /// ActivityBase into the panel view model; other update actions are ignored.
        /// </summary>
        private void ActivityUpdated(object sender, ActivityUpdateEvent e)
        {
            if (e.Action == ActivityUpdateAction.Deleted)
            {
                var viewmodel = DataContext as ActivityPanelControlViewModel;
                viewmodel.ActivityId = viewmodel.ActivityViewModel.ActivityBase.ActivityId;
            }
        }

        public void Dispose()
        {
            Messenger.Default.Unregister<ActivityControlMessage>(this, OnActivityPanelControlMessageReceived);
            Messenger.Default.Unregister<UpdateLocalizationMessage>(this, OnLanguageChangeMessageReceived);
            if (_currentActivity != null)
                _currentActivity.ActivityUpdated -= ActivityUpdated;
        }

        /// <summary>
        /// Passes the parent window handle captured in the constructor to SetAsDefault.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            LogService.LogInfo("Clicked \"Save as Default\" link from Taskpane", true);
            (DataContext as ActivityPanelControlViewModel).SetAsDefault(owner);
        }

        /// <summary>
        /// Lets only digits into the text box and refuses a leading zero. Typing 0 into an empty
        /// box is rejected, 5 then 0 gives 50, and input containing a non-digit such as a or - is
        /// blocked because the regex finds a match.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            var textBox = sender as TextBox;
            if (textBox.Text.Length == 0 && e.Text == "0")
            {
                e.Handled = true;
                return;
            }

            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Moves the activity message registration to a new token. The unregister call must use the
        /// old token before it is overwritten, or the old registration stays active. The new token
        /// is also what later child view models receive.
        /// </summary>
        public void UpdateToken(string token)
        {
            var viewmodel = DataContext as ActivityPanelControlViewModel;
            Messenger.Default.Unregister<ActivityControlMessage>(this, viewmodel.Token, OnActivityPanelControlMessageReceived);
            viewmodel.Token = token;
            Messenger.Default.Register<ActivityControlMessage>(this, viewmodel.Token, OnActivityPanelControlMessageReceived);
        }
    }
}
