/*
 * Keeps a fill-in-the-blank activity's settings in step with its editor: the number of blanks,
 * hidden names and the accepted answers for each blank. Each setter writes through to the
 * FillinBlanksActivity held in ActivityBase and, unless IsRefresh is set, logs the change and
 * calls NotifyActivityChanged. Refresh loads the model into the properties with IsRefresh on, so
 * loading neither logs nor notifies. CorrectAnswers holds one Answer row per blank, and each row's
 * AnswerUpdated event rebuilds the model's answer list. That list holds one JSON string array per
 * blank, in the same order as the rows.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Model;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using Calvodor2.Logging;
using GalaSoft.MvvmLight.Ioc;

namespace CalvoDor2.Controls.ViewModel.Activities
{
    public class FillinBlanksUserControlViewModel : ActivityBaseViewModel
    {
        private Activity _activity;
        /// <summary>
        /// Window handle passed to the alert dialog; the constructor replaces this default.
        /// </summary>
        private IntPtr _handle = new IntPtr();
        /// <summary>
        /// Options for the blanks picker, read from translation keys and converted to int.
        /// </summary>
        public ObservableCollection<int> NumberOfChoices { get; set; }
        public ObservableCollection<Answer> CorrectAnswers { get; set; }
        /// <summary>
        /// Mirrors FillinBlanksActivity.NumberOfBlanks.
        /// </summary>
        private int _choice = 0;
        private bool _hideParticipantNames = false;
        private bool _hasCorrectAnswers = false;


        public int Choice
        {
            get => _choice;
            set
            {
                // Once CancelModification is true, every later set is ignored until something
                // resets the flag.
                if (CancelModification)
                {
                    return;
                }

                // An activity that already has an ActivityId may not change its blank count from
                // the editor, so the user is alerted and further sets are blocked; Refresh skips
                // this check because IsRefresh is true.
                if (IsRefresh == false && !string.IsNullOrEmpty(Activity.ActivityBase.ActivityId))
                {
                    SimpleIoc.Default.GetInstance<IMessageBoxService>()
                        .ShowAlert(TranslationHelper.Translate("lang_alerts_text.change_prop_not_allowed"),
                            AlertDialogIcon.Info, _handle, true);
                    CancelModification = true;
                    return;
                }

                _choice = value;
                ((FillinBlanksActivity)ActivityBase).NumberOfBlanks = value;

                // Zero leaves the existing answer rows as they are.
                if (_choice > 0)
                {
                    // Resizes the rows to match: going from 4 to 2 removes rows 3 and 2, and going
                    // from 2 to 4 appends two empty rows.
                    UpdateChoices();
                }

                if (!IsRefresh)
                {
                    LogService.LogInfo($"Selected number of choices: {Choice}");
                    Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity);
                }

                RaisePropertyChanged(() => Choice);
            }
        }

        public bool HideParticipantNames
        {
            get => _hideParticipantNames;
            set
            {
                _hideParticipantNames = value;
                ((FillinBlanksActivity)ActivityBase).IsNamesHidden = value;
                if (!IsRefresh)
                {
                    LogService.LogInfo($"{((HideParticipantNames) ? "Checked" : "Unchecked")} \"Hide participant names\"");
                    Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity);
                }

                RaisePropertyChanged(() => HideParticipantNames);
            }
        }

        public bool HasCorrectAnswers
        {
            get => _hasCorrectAnswers;
            set
            {
                _hasCorrectAnswers = value;
                if (!value)
                {
                    // Records whether any rows existed, so the HasCorrectAnswers notification
                    // below is sent only when something was actually removed.
                    var isClear = CorrectAnswers.Count > 0;
                    ((FillinBlanksActivity)ActivityBase).CorrectAnswers.Clear();
                    // ClearAll unsubscribes each row before clearing, so discarded rows can no
                    // longer rebuild the model list.
                    ClearAll();


                    if (isClear && !IsRefresh)
                    {
                        Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity,
                            changedProperty: ChangedProperty.HasCorrectAnswers);
                    }
                }
                else
                {
                    // Creates empty rows up to Choice, after trimming any rows beyond it.
                    UpdateChoices();
                }

                if (!IsRefresh)
                {
                    LogService.LogInfo($"{((HasCorrectAnswers) ? "Checked" : "Unchecked")} \"Has correct answers\"");
                    Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity);
                }

                RaisePropertyChanged(() => HasCorrectAnswers);
            }
        }
        /// <summary>
        /// Set by the Choice setter when a change is refused; it blocks all later Choice sets.
        /// </summary>
        public bool CancelModification { get; internal set; } = false;

        public FillinBlanksUserControlViewModel(Activity activity, IntPtr handle)
        {
            ActivityBase = activity.ActivityBase;
            Activity = activity;
            _activity = activity;
            NumberOfChoices = new ObservableCollection<int>()
            {
                TranslationHelper.TranslateToInt("lang_common.choice_1"),
                TranslationHelper.TranslateToInt("lang_common.choice_2"),
                TranslationHelper.TranslateToInt("lang_common.choice_3"),
                TranslationHelper.TranslateToInt("lang_common.choice_4"),
                TranslationHelper.TranslateToInt("lang_common.choice_5")
            };

            CorrectAnswers = new ObservableCollection<Answer>();
            _handle = handle;
        }

        internal void Refresh()
        {
            // IsRefresh suppresses logging, notifications and the Choice ActivityId check while
            // the model is copied in.
            IsRefresh = true;
            var activity = (FillinBlanksActivity)ActivityBase;
            HideParticipantNames = activity.IsNamesHidden;
            // The Choice setter creates empty rows here; ClearAll below discards them when the
            // model has stored answers.
            Choice = activity.NumberOfBlanks;

            // With no stored answers, HasCorrectAnswers keeps its previous value and the empty
            // rows remain.
            if (activity.CorrectAnswers.Count > 0)
            {
                HasCorrectAnswers = true;
                ClearAll();
                foreach (var correctAnswer in activity.CorrectAnswers)
                {
                    // Each stored entry is a JSON string array that is shown joined, so
                    // ["cat","kitten"] becomes "cat; kitten".
                    var answers = ActivityManager.Instance.ToObject<string[]>(correctAnswer);
                    string text = "";
                    if (answers != null)
                    {
                        text = String.Join("; ", answers);
                    }


                    var answer = new Answer()
                    {
                        Text = text
                    };
                    answer.Answers = new ObservableCollection<string>(answers ?? new string[0]);
                    answer.AnswerUpdated += AnswerUpdated;
                    CorrectAnswers.Add(answer);
                }
            }

            StartWithSlide = activity.StartWithSlide;
            CanMinimizeWindow = activity.CanMinimize;

            CanCountDown = activity.CanCountDown;
            // Index 0 means seconds and 1 means minutes: 120 gives index 1 and 2 minutes, 90 gives
            // index 0 and 90 seconds, and 45 gives index 0 and 45 seconds.
            if (CanCountDown)
            {
                var time = activity.CountDown;
                if (time < 60)
                {
                    TimeSelectedIndex = 0;
                }
                else
                {
                    TimeSelectedIndex = (time % 60 == 0) ? 1 : 0;
                }

                CountDownTime = TimeSelectedIndex == 0 ? time : time / 60;
            }

            IsRefresh = false;
        }


        /// <summary>
        /// The loop starts at the current count, so existing rows and their text are kept.
        /// </summary>
        private void UpdateChoices()
        {
            ClearCorrectAnswers();

            for (int i = CorrectAnswers.Count; i < Choice; i++)
            {
                var answer = new Answer();
                answer.AnswerUpdated += AnswerUpdated;
                CorrectAnswers.Add(answer);
            }
        }

        private void ClearCorrectAnswers()
        {
            if (CorrectAnswers.Count > 0)
            {
                // Runs from the end down to Choice so each RemoveAt index stays valid.
                for (int i = CorrectAnswers.Count - 1; i >= Choice; i--)
                {
                 
                    CorrectAnswers[i].AnswerUpdated -= AnswerUpdated;
                    var fillInActivity = ((FillinBlanksActivity)ActivityBase);
                    // The model entry is removed only while both lists are the same length, which
                    // keeps them aligned by index.
                    if (fillInActivity.CorrectAnswers.Count == CorrectAnswers.Count)
                    {
                        fillInActivity.CorrectAnswers.RemoveAt(i);
                    }
                    CorrectAnswers.RemoveAt(i);
                }
            }
        }

        private void ClearAll()
        {
            if (CorrectAnswers.Count > 0)
            {
                foreach (var answer in CorrectAnswers)
                {
                    answer.AnswerUpdated-= AnswerUpdated;
                }
            }

            CorrectAnswers.Clear();
        }

        /// <summary>
        /// Rebuilds the whole model list from every row each time any one row changes. This keeps
        /// the entries in row order.
        /// </summary>
        private void AnswerUpdated(object sender, EventArgs e)
        {
            var fillInActivity = ((FillinBlanksActivity)ActivityBase);
            fillInActivity.CorrectAnswers.Clear();
            foreach (var correctAnswer in CorrectAnswers)
            {
                
                if (!string.IsNullOrEmpty(correctAnswer.Text))
                {
                    // The text is split on ";" and each answer trimmed, so "cat; kitten" (the form
                    // Refresh shows) is stored as "cat" and "kitten".
                    var answer =
                        correctAnswer.Text.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).Where(a => a.Length > 0).ToArray();
                    var json = ActivityManager.Instance.ToJson(answer);
                    fillInActivity.CorrectAnswers.Add(json);
                    // A notification is sent once per non-empty row, not once per rebuild.
                    if (!IsRefresh)
                    {
                        Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity);
                    }
                }
                else
                {
                    //cause list cannot be null therefor adding empty answer to maintain sync with list
                    var json = ActivityManager.Instance.ToJson(new[]{""});
                    fillInActivity.CorrectAnswers.Add(json);
                    if (!IsRefresh)
                    {
                        Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity);
                    }
                }
            }
        }

        /// <summary>
        /// Like AnswerUpdated, but it serializes each row's Answers collection instead of parsing
        /// Text. Empty rows are stored the same way as filled ones.
        /// </summary>
        public void UpdateAnswersCollection()
        {
            {
                var fillInActivity = ((FillinBlanksActivity)ActivityBase);
                fillInActivity.CorrectAnswers.Clear();
                foreach (var correctAnswer in CorrectAnswers)
                {

                    var answers = ActivityManager.Instance.ToJson(correctAnswer.Answers);
                    fillInActivity.CorrectAnswers.Add(answers);
                    if (!IsRefresh)
                    {
                        Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity);
                    }
                }

                // When at least one row exists, a further notification flags the HasCorrectAnswers
                // change.
                if (CorrectAnswers.Count > 0)
                {
                    if (!IsRefresh)
                    {
                        Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity,
                            changedProperty: ChangedProperty.HasCorrectAnswers);
                    }
                }
            }
        }
    }
}
