/*
 * Backs the multiple-choice settings panel. Each setter writes its value into the shared
 * MultipleChoiceActivity, logs the change and notifies the activity. Refresh copies the stored
 * activity back into the properties with IsRefresh set, so nothing is logged, notified or prompted
 * while it runs. Setters call one another: quiz mode forces correct answers and points, and
 * turning correct answers off ends quiz mode, so the order of assignments matters. PromptIfNeeded
 * and PromptTrialWindowIfNeeded can show an alert or the trial window and veto a change before it
 * is stored.
 */
namespace CalvoDor2.Controls.ViewModel.Activities {
    using Services.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using CalvoDor2.Controls.Helpers;
    using CalvoDor2.Controls.Model;
    using CalvoDor2.Core.DTO;
    using CalvoDor2.Core.DTO.Activities;
    using CalvoDor2.Core.Helpers;
    using CalvoDor2.Core.Model;
    using CalvoDor2.Core.Services;
    using CalvoDor2.Core.Services.Interfaces;
    using Calvodor2.Logging;
    using GalaSoft.MvvmLight.Ioc;
    using Microsoft.VisualBasic;

    public class MultipleChoiceUserControlViewModel : ActivityBaseViewModel {
        /// <summary>
        /// While true, setting AllowSelectingMultiple or CorrectChoice leaves McCorrectAnswers
        /// untouched, so Refresh can restore stored answers without clearing or rewriting them.
        /// </summary>
        bool _calledOnRefresh;
        Activity _activity;
        IntPtr _handle;

        public ObservableCollection<int> NumberOfChoices { get; set; }

        int _choice;
        public int Choice {
            get => _choice;
            set {
                // Once CancelModification is true, every later Choice assignment is dropped until
                // something sets it back to false.
                if (CancelModification)
                    return;
                if (IsCalledByUI != true) {
                    // The prompt is shown whenever the activity has an id, because calledByOther
                    // is set and value is false; a vetoed change also sets CancelModification so
                    // later assignments stop too.
                    if (PromptIfNeeded(value: false, isCalledByAutoCorrectAnswer: false, calledByOther: true)) {
                        CancelModification = true;
                        return;
                    }
                }
                _choice = value;
                // Rebuilding Choices drops any IsSelected flags, so correct answers picked before
                // a count change are no longer marked in the list.
                if (_choice > 0) {
                    try {
                        this.UpdateChoices();
                    } catch {
                        // ignore
                    }
                }

                if (!this.IsRefresh) {
                    LogService.LogInfo($"Selected number of choices: {this.Choice}", true);
                    this.Activity.NotifyActivityChanged(ActivityUpdateAction.UI, false, ChangedProperty.Default);
                }

                this.RaisePropertyChanged(() => this.Choice);
            }
        }

        bool _allowSelectingMultiple;
        public bool AllowSelectingMultiple {
            get => _allowSelectingMultiple;
            set {
                if (IsCalledByUI != true) {
                    if (PromptIfNeeded(value: false, isCalledByAutoCorrectAnswer: false, calledByOther: true)) {
                        return;
                    }
                }
                _allowSelectingMultiple = value;
                ((MultipleChoiceActivity)ActivityBase).McAllowSelectingMultiple = value;
                // Switching between single and multiple answers clears the old correct answers,
                // except during Refresh, where the stored answers must survive.
                if (!_calledOnRefresh) {
                    ClearCorrectChoices();
                }
                // When correct answers are still on after the mode switch, the matching drop-down
                // opens and the first choice becomes the correct answer; Choices must not be empty
                // here.
                if (!IsRefresh && HasCorrectAnswers) {
                    InvalidateDropDown();
                    if (CorrectChoice == null) {
                        var firstChoice = this.Choices[0];
                        firstChoice.IsSelected = true;
                        CorrectChoice = firstChoice;
                    }
                }
                if (!IsRefresh) {
                    LogService.LogInfo($"{(AllowSelectingMultiple ? "Checked" : "Unchecked")} \"Allow selecting multiple\"", true);
                    this.Activity.NotifyActivityChanged(ActivityUpdateAction.UI, false, ChangedProperty.Default);
                }
                this.RaisePropertyChanged(() => this.AllowSelectingMultiple);
            }
        }

        CorrectAnswer _correctChoice;
        public CorrectAnswer CorrectChoice {
            get => _correctChoice;
            set {
                // The field is stored first, so the ClearCorrectChoices reached through
                // UpdateHasCorrectAnswerCheckbox already sees null and does not call back into
                // this setter.
                _correctChoice = value;

                if (!this._calledOnRefresh) {
                    this.UpdateCorrectChoices();
                }
                if (!this.IsRefresh) {
                    if (this.CorrectChoice != null) {
                        LogService.LogInfo($"Picked correct answer: {this.CorrectChoice.Choice}", true);
                    } else {
                        // A null answer outside Refresh syncs the checkbox: HasCorrectAnswers
                        // becomes false unless some choice is still selected.
                        UpdateHasCorrectAnswerCheckbox();
                    }
                    this.Activity.NotifyActivityChanged(ActivityUpdateAction.UI, false, ChangedProperty.CorrectAnswer);
                }

                this.RaisePropertyChanged(() => this.CorrectChoice);
            }
        }

        int _selectedPoint;
        public int SelectedPoint {
            get => _selectedPoint;
            set {
                // Prompts are skipped when IsCalledByUI is set, which HasCorrectAnswers does while
                // it turns quiz mode off.
                if (IsCalledByUI != true) {
                    if (PromptTrialWindowIfNeeded()) {
                        return;
                    }

                    if (PromptIfNeeded(isCalledbyPoint: true)) {
                        return;
                    }
                }

                // The equality check also ends the recursion when quiz mode is turned on.
                // IsQuizMode sets SelectedPoint to 1 while _isQuizMode is still false, so this
                // setter sets IsQuizMode to true again. The nested call finds _selectedPoint
                // already 1 and stops.
                if (_selectedPoint != value) {
                    _selectedPoint = value;
                    ((MultipleChoiceActivity)ActivityBase).CorrectPoints = value;
                    if (!IsRefresh) {
                        // Picking a point level outside Refresh switches quiz mode on if it is
                        // off.
                        if (!IsQuizMode)
                            IsQuizMode = true;
                        if (IsQuizMode)
                            LogService.LogInfo($"Selected difficulty level: {this.SelectedPoint}", true);
                        this.Activity.NotifyActivityChanged(ActivityUpdateAction.UI, false, ChangedProperty.CorrectPoints);
                    }
                }

                this.RaisePropertyChanged(() => this.SelectedPoint);
            }
        }

        SpeedBonusPoint _selectedSpeedBonusPoint;
        public SpeedBonusPoint SelectedSpeedBonusPoint {
            get => _selectedSpeedBonusPoint;
            set {
                _selectedSpeedBonusPoint = value;

                // A Point of -1 means no speed bonus and is stored on the activity as null.
                if (value.Point == -1) {
                    ((MultipleChoiceActivity)ActivityBase).CorrectSpeedBonus = null;
                } else {
                    ((MultipleChoiceActivity)ActivityBase).CorrectSpeedBonus = this.SelectedSpeedBonusPoint.Point;
                }

                if (!IsRefresh) {
                    LogService.LogInfo($"Selected Points: {this.SelectedSpeedBonusPoint.Point}", true);
                    this.Activity.NotifyActivityChanged(ActivityUpdateAction.UI, false, ChangedProperty.Default);
                }

                this.RaisePropertyChanged(() => this.SelectedSpeedBonusPoint);
            }
        }

        public Action ResetRating { get; set; }

        bool _isQuizMode;
        public bool IsQuizMode {
            get => _isQuizMode;
            set {
                if (IsCalledByUI != true) {
                    if (PromptTrialWindowIfNeeded()) {
                        return;
                    }

                    if (PromptIfNeeded(value: value)) {
                        return;
                    }
                }

                ((MultipleChoiceActivity)ActivityBase).IsQuizMode = value;

                // The activity wrapper keeps its own IsQuizMode copy alongside the one on
                // ActivityBase, and both are updated.
                this._activity.IsQuizMode = value;

                if (!this.IsRefresh) {
                    LogService.LogInfo($"{(value ? "Checked" : "Unchecked")} \"Quiz mode\"", true);
                }

                // Turning quiz mode off resets the point level to 0 and calls ResetRating if a
                // handler is set. Because _isQuizMode still holds true here, the SelectedPoint
                // setter does not switch quiz mode back on.
                if (value == false) {
                    this.SelectedPoint = 0;
                    if (this.ResetRating != null) {
                        this.ResetRating.Invoke();
                    }
                }
                // Quiz mode needs correct answers, so turning it on always sets HasCorrectAnswers;
                // the default level 1 is applied only outside Refresh, where Refresh supplies the
                // stored level itself.
                if (value == true) {
                    if (!this.IsRefresh) {
                        this.SelectedPoint = 1;
                    }
                    this.HasCorrectAnswers = true;
                }

                // _isQuizMode is assigned only at the end, so nested setters called above still
                // see the previous mode.
                this._isQuizMode = value;

                this.RaisePropertyChanged(() => this.IsQuizMode);
            }
        }

        /// <summary>
        /// Set only inside this class, around internal assignments that must skip the prompts in
        /// the setters.
        /// </summary>
        public bool IsCalledByUI { get; private set; } = false;

        bool _hasCorrectAnswers;
        public bool HasCorrectAnswers {
            get => _hasCorrectAnswers;
            set {
                if (IsCalledByUI != true) {
                    if (PromptIfNeeded(value: false, isCalledByAutoCorrectAnswer: true)) {
                        return;
                    }
                }
                // IsCalledByUI is raised around the inner assignment so IsQuizMode does not show
                // its own prompt or trial window while being turned off as a side effect.
                if (!IsRefresh && value == false && IsQuizMode == true) {
                    IsCalledByUI = true;
                    IsQuizMode = false;
                    IsCalledByUI = false;
                }

                _hasCorrectAnswers = value;
                ((MultipleChoiceActivity)ActivityBase).HasCorrectAnswers = value;

                if (value == true) {
                    if (!IsRefresh) {
                        this.InvalidateDropDown();

                        if (CorrectChoice == null) {
                            LogService.LogInfo($"{( HasCorrectAnswers ? "Checked" : "Unchecked")} \"Has correct answers\"", true);
                            // Needs at least one entry in Choices. In multiple mode the first
                            // choice is also marked selected, so UpdateCorrectChoices records it.
                            var firstChoice = this.Choices[0];
                            if (AllowSelectingMultiple) {
                                firstChoice.IsSelected = true;
                            }
                            CorrectChoice = firstChoice;
                        }
                    }
                } else {
                    if (!IsRefresh) {
                        LogService.LogInfo($"{(HasCorrectAnswers ? "Checked" : "Unchecked")} \"Has correct answers\"", true);
                    }
                    // Turning correct answers off closes both drop-downs and clears the stored
                    // answers and selections, and ends quiz mode if it was still on.
                    this.IsDropDownOpen = false;
                    this.IsMultiDropDownOpen = false;
                    this.ClearCorrectChoices();
                    if (IsQuizMode) {
                        IsQuizMode = false;
                    }
                }

                if (!IsRefresh) {
                    this.Activity.NotifyActivityChanged(ActivityUpdateAction.UI);
                }

                this.RaisePropertyChanged(() => this.HasCorrectAnswers);
            }
        }

        /// <summary>
        /// Opens only the drop-down that matches the current mode, and only when no correct answer
        /// is stored yet; when answers already exist, both drop-downs keep their current state.
        /// </summary>
        private void InvalidateDropDown() {
            if (((MultipleChoiceActivity)ActivityBase).McCorrectAnswers.Count == 0) {
                IsDropDownOpen = false;
                IsMultiDropDownOpen = false;
                if (AllowSelectingMultiple) {
                    IsMultiDropDownOpen = true;
                } else {
                    IsDropDownOpen = true;
                }
            }
        }

        bool _isDropDownOpen;
        public bool IsDropDownOpen {
            get => _isDropDownOpen;
            set {
                _isDropDownOpen = value;
                this.RaisePropertyChanged(() => this.IsDropDownOpen);
            }
        }

        bool _isMultiDropDownOpen;
        public bool IsMultiDropDownOpen {
            get => _isMultiDropDownOpen;
            set {
                _isMultiDropDownOpen = value;
                this.RaisePropertyChanged(() => this.IsMultiDropDownOpen);
            }
        }

        public ObservableCollection<CorrectAnswer> Choices { get; set; }
        IShowWebViewService _webviewService;

        /// <summary>
        /// Forced to true whenever the config does not mark IsQuizModePro as true, so only then can
        /// a false value reach PromptTrialWindowIfNeeded.
        /// </summary>
        bool _isPro;
        public bool IsPro {
            get => _isPro;
            set {
                var isQuizModePro = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig().UserInfo?.User?.IsQuizModePro;
                if (isQuizModePro == true)
                {
                    this._isPro = value;
                } else {
                    this._isPro = true;
                }
                this.RaisePropertyChanged(() => this.IsPro);
            }
        }

        public bool CancelModification { get; set; }

        /// <summary>
        /// The option counts offered in NumberOfChoices come from translation lookups; Choices
        /// stays empty until Choice is set, normally by Refresh.
        /// </summary>
        public MultipleChoiceUserControlViewModel(Activity activity, bool isPro, IShowWebViewService showWebViewService, IntPtr handle) {
            this.ActivityBase = activity.ActivityBase;
            this.Activity = activity;
            this._activity = activity;

            this.NumberOfChoices = new ObservableCollection<int> {
                TranslationHelper.TranslateToInt("lang_common.choice_2"),
                TranslationHelper.TranslateToInt("lang_common.choice_3"),
                TranslationHelper.TranslateToInt("lang_common.choice_4"),
                TranslationHelper.TranslateToInt("lang_common.choice_5"),
                TranslationHelper.TranslateToInt("lang_common.choice_6"),
                TranslationHelper.TranslateToInt("lang_common.choice_7"),
                TranslationHelper.TranslateToInt("lang_common.choice_8")
            };

            this.Choices = new ObservableCollection<CorrectAnswer>();
            this.IsDropDownOpen = false;
            this.IsMultiDropDownOpen = false;
            _webviewService = showWebViewService;
            this.IsPro = isPro;
            _handle = handle;
        }

        /// <summary>
        /// Swaps the activity without rebuilding Choices or reloading any property; Refresh does
        /// the reloading.
        /// </summary>
        public void ReInitialize(Activity activity) {
            this.ActivityBase = activity.ActivityBase;
            this.Activity = activity;
            this._activity = activity;
        }

        internal void Refresh() {
            this.IsRefresh = true;

            var mcActivity = (MultipleChoiceActivity)this.ActivityBase;

            // Choice is set first so that Choices exists before stored correct answers are matched
            // against it below.
            this.Choice = mcActivity.McChoices.Count;

            this._calledOnRefresh = true;
            this.AllowSelectingMultiple = mcActivity.McAllowSelectingMultiple;
            this._calledOnRefresh = false;

            this.StartWithSlide = mcActivity.StartWithSlide;
            this.CanMinimizeWindow = mcActivity.CanMinimize;

            this.CanCountDown = mcActivity.CanCountDown;
            if (this.CanCountDown) {
                var countDown = mcActivity.CountDown;
                // Counts of at least 60 that divide evenly by 60 take index 1 and are shown
                // divided by 60; everything else takes index 0 and is shown as is. For example,
                // 120 gives index 1 and 2, 90 gives index 0 and 90, and 45 gives index 0 and 45.
                this.TimeSelectedIndex = countDown < 60 ? 0 : (countDown % 60 == 0 ? 1 : 0);
                this.CountDownTime = this.TimeSelectedIndex == 0 ? countDown : countDown / 60;
            }

            // If the stored flag is false, this runs the clearing branch of the setter and empties
            // McCorrectAnswers before anything is matched.
            this.HasCorrectAnswers = mcActivity.HasCorrectAnswers;

            if (this.HasCorrectAnswers) {
                if (mcActivity.McCorrectAnswers?.Count > 0) {
                    if (this.AllowSelectingMultiple) {
                        this._calledOnRefresh = true;

                        // Each stored answer is matched to a choice by its first character. With
                        // _calledOnRefresh set, McCorrectAnswers is left as stored instead of
                        // being rebuilt after every match.
                        foreach (var item in mcActivity .McCorrectAnswers) {
                            var match = this.Choices.FirstOrDefault(t => t.Choice == item.ToCharArray()[0]);
                            if (match != null) {
                                match.IsSelected = true;
                                this.CorrectChoice = match;
                            }
                        }

                        this._calledOnRefresh = false;
                    } else {
                        // In single mode, assigning the match rewrites McCorrectAnswers to that
                        // one letter; if no choice matches, CorrectChoice stays null and the list
                        // is left alone.
                        var match = this.Choices.FirstOrDefault(t => t.Choice == mcActivity.McCorrectAnswers[0].ToCharArray()[0]);
                        this.CorrectChoice = match;
                    }
                }
            }
            this.IsQuizMode = mcActivity.IsQuizMode;

            if (this.IsQuizMode) {
                // Reads CorrectPoints.Value, so a quiz-mode activity is expected to carry a point
                // level.
                this.SelectedPoint = mcActivity.CorrectPoints.Value;
            }

            // Cleared last, so every assignment above ran without logging, notification or
            // prompts.
            this.IsRefresh = false;
        }

        private void UpdateChoices() {
            this.Choices.Clear();
            // Each label contributes only its first character, which becomes the letter of the
            // choice and the string stored in McChoices.
            var choices = new[] {
                TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_a")[0],
                TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_b")[0],
                TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_c")[0],
                TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_d")[0],
                TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_e")[0],
                TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_f")[0],
                TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_g")[0],
                TranslationHelper.Translate("lang_taskpane_multiple_choice.choice_h")[0]
            };

            var mcActivity = (MultipleChoiceActivity)this.ActivityBase;

            if (mcActivity.McChoices == null) {
                mcActivity.McChoices = new List<string>();
            } else {
                mcActivity.McChoices.Clear();
            }

            // Rebuilds the view list and the activity list in step. For example, Choice 4 yields
            // the first four letters in both, and any earlier entries are dropped.
            for (var i = 0; i < Choice; i++) {
                this.Choices.Add(new CorrectAnswer { Choice = choices[i] });
                mcActivity.McChoices.Add(choices[i].ToString());
            }
        }

        private void UpdateCorrectChoices() {
            var mcActivity = (MultipleChoiceActivity)this.ActivityBase;

            if (mcActivity.McCorrectAnswers == null) {
                mcActivity.McCorrectAnswers = new List<string>();
            }

            // Nothing is rewritten while CorrectChoice is null. Otherwise the list is replaced: in
            // multiple mode by every selected choice in display order, for example A–D with B and
            // D selected gives B and D; in single mode by CorrectChoice alone.
            if (this.CorrectChoice != null) {
                mcActivity.McCorrectAnswers.Clear();
                if (AllowSelectingMultiple == true) {
                    foreach (var choice in this.Choices) {
                        if (choice.IsSelected) {
                            mcActivity.McCorrectAnswers.Add(choice.Choice.ToString());
                        }
                    }
                } else {
                    mcActivity.McCorrectAnswers.Add(CorrectChoice.Choice.ToString());
                }
            }
        }

        void UpdateHasCorrectAnswerCheckbox() {
            HasCorrectAnswers = Choices.Any(t => t.IsSelected == true);
        }

        /// <summary>
        /// Clears the stored answers and selections before nulling CorrectChoice. Outside Refresh,
        /// the CorrectChoice setter then finds nothing selected and sets HasCorrectAnswers to
        /// false.
        /// </summary>
        private void ClearCorrectChoices() {
            var mcActivity = (MultipleChoiceActivity)this.ActivityBase;

            if (mcActivity.McCorrectAnswers == null) {
                mcActivity.McCorrectAnswers = new List<string>();
            }

            mcActivity.McCorrectAnswers.Clear();
            foreach (var choice in this.Choices) {
                choice.IsSelected = false;
            }
            if (this.CorrectChoice != null) {
                this.CorrectChoice = null;
            }
        }

        internal void ShowTrialWindow(string id) {
            LogService.LogDebug("ShowTrialWindow: " + id);
            LogService.LogInfo("[C] Clicked \"Try Pro\\Upgrade To Pro\" button", true);
            // The trial request carries the activity data for the given id and opens in its own
            // window.
            RootPayload data = new RootPayload {
                Type = PayloadStatus.StartTrial,
                Data = ActivityManager.Instance.ToJson(id)
            };
            _webviewService.PostWebMessage(data, true, WebViewOpenMode.Window, NetworkStatus.Online);
        }

        internal bool PromptIfNeeded(bool value = true, bool isCalledbyPoint = false, bool calledByOther = false, bool isCalledByAutoCorrectAnswer = false) {

            // Runs only outside Refresh and only for an activity that already has an id. A true
            // result tells the calling setter to drop the change.
            if (this.IsRefresh == false && !String.IsNullOrEmpty(this.Activity.ActivityBase.ActivityId)) {
                string alertText = "";
                bool prompt = false;
                // A stored quiz-mode activity prompts for everything except the point setter, with
                // a separate text for the automatic correct-answer change. Otherwise a prompt
                // appears when value is true, which IsQuizMode passes when being turned on, or
                // when calledByOther is set.
                if (((MultipleChoiceActivity)this._activity.ActivityBase).IsQuizMode) {

                    if (isCalledByAutoCorrectAnswer) {
                        prompt = true;
                        alertText = TranslationHelper.Translate("lang_alerts_text.change_prop_not_allowed");
                    } else if (isCalledbyPoint == false) {
                        prompt = true;
                        alertText = TranslationHelper.Translate("lang_alerts_text.change_prop_quiz_mode");
                    }

                } else if (value) {
                    prompt = true;
                    alertText = TranslationHelper.Translate("lang_alerts_text.change_quiz_mode");
                } else if (calledByOther) {
                    prompt = true;
                    alertText = TranslationHelper.Translate("lang_alerts_text.change_prop_not_allowed");
                }

                if (prompt) {
                    SimpleIoc.Default.GetInstance<IMessageBoxService>().ShowAlert(alertText, AlertDialogIcon.Info, _handle, true);
                    return true;
                }
            }

            return false;
        }

        internal bool PromptTrialWindowIfNeeded() {
            bool b = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig().UserInfo?.User?.IsQuizModePro ?? 
                default;
            // The trial window appears only outside Refresh, when the config marks IsQuizModePro
            // true and IsPro is false; showing it vetoes the change.
            if (this.IsRefresh == false && IsPro == false && b) {
                ShowTrialWindow("pro_activity_quiz_mode");
                return true;
            } else {
                return false;
            }
        }
    }
}
