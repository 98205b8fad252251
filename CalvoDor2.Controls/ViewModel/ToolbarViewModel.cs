/*
 * Turns slideshow toolbar clicks into ToolbarMessage broadcasts and tracks whether the toolbar is
 * collapsed. Navigation, leaderboard, quick poll, name picking and ending the show each send a
 * message with only Action set. UpdateAnnotation maps a button tag to an annotation type and, for
 * pens, a colour. Hiding and showing only flip HideCalvoDorToolbar locally, and a
 * ResetToolbarControlsMessage from any sender makes the toolbar visible again.
 */
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;

namespace CalvoDor2.Controls.ViewModel
{
    public class ToolbarViewModel : ViewModelBase
    {
        #region Constructor

        public ToolbarViewModel()
        {
            // None of these commands has a CanExecute predicate, so controls bound to them are
            // always enabled.
            NextSlideCommand = new RelayCommand(ExecuteNextSlideCommand);
            PreviousSlideCommand = new RelayCommand(ExecutePreviousSlideCommand);
            ShowToolbarCommand = new RelayCommand(ExecuteShowToolbarCommand);
            HideToolbarCommand = new RelayCommand(ExecuteHideToolbarCommand);
            LeaderBoardCommand = new RelayCommand(ExecuteLeaderBoardCommand);
            QuickPollCommand = new RelayCommand(ExecuteQuickPollCommand);
            PickNameCommand = new RelayCommand(ExecutePickNameCommand);
            EndSlideShowCommand = new RelayCommand(ExecuteEndSlideShowCommand);
            HideCalvoDorToolbar = false;
            // Any component can force the toolbar back to visible by broadcasting this message.
            MessengerInstance.Register<ResetToolbarControlsMessage>(this, OnResetToolbarControlMessageReceived);
        }

        private void OnResetToolbarControlMessageReceived(ResetToolbarControlsMessage obj)
        {
            this.HideCalvoDorToolbar = false;
        }

        #endregion

        #region Properties

        bool _hideCalvoDorToolbar;
        /// <summary>
        /// True means the toolbar is collapsed. It starts false and changes only through the hide
        /// and show commands and the reset message.
        /// </summary>
        public bool HideCalvoDorToolbar
        {
            get => _hideCalvoDorToolbar;
            set
            {
                _hideCalvoDorToolbar = value;
                RaisePropertyChanged(() => HideCalvoDorToolbar);
            }
        }
        #endregion

        /// <summary>
        /// Tags are compared exactly and case-sensitively, and an unknown or null tag sends
        /// nothing. Example: "RedPen" sends an Annotation action with AnnotationType.Pen and
        /// PenType.Red.
        /// </summary>
        internal void UpdateAnnotation(string tag)
        {
            if (tag == "Arrow")
            {
                // Tools that are not pens leave PenType at its default.
                MessengerHelper.BroadcastMessage(new ToolbarMessage
                {
                    Action = ToolbarAction.Annotation,
                    AnnotationType = AnnotationType.Arrow
                });
            }
            else if (tag == "Laser")
            {
                MessengerHelper.BroadcastMessage(new ToolbarMessage
                {
                    Action = ToolbarAction.Annotation,
                    AnnotationType = AnnotationType.Laser
                });
            }
            else if (tag == "Highlighter")
            {
                MessengerHelper.BroadcastMessage(new ToolbarMessage
                {
                    Action = ToolbarAction.Annotation,
                    AnnotationType = AnnotationType.Highlighter,
                });
            }
            else if (tag == "Eraser")
            {
                MessengerHelper.BroadcastMessage(new ToolbarMessage
                {
                    Action = ToolbarAction.Annotation,
                    AnnotationType = AnnotationType.Eraser
                });
            }
            else if (tag == "BlackPen")
            {
                // The three pen tags differ only in PenType.
                MessengerHelper.BroadcastMessage(new ToolbarMessage
                {
                    Action = ToolbarAction.Annotation,
                    AnnotationType = AnnotationType.Pen,
                    PenType = PenType.Black
                });
            }
            else if (tag == "RedPen")
            {
                MessengerHelper.BroadcastMessage(new ToolbarMessage
                {
                    Action = ToolbarAction.Annotation,
                    AnnotationType = AnnotationType.Pen,
                    PenType = PenType.Red
                });
            }
            else if (tag == "BluePen")
            {
                MessengerHelper.BroadcastMessage(new ToolbarMessage
                {
                    Action = ToolbarAction.Annotation,
                    AnnotationType = AnnotationType.Pen,
                    PenType = PenType.Blue
                });
            }
        }

        #region Commands

        public RelayCommand NextSlideCommand { get; private set; }
        /// <summary>
        /// Only Action is filled in; changing the slide is left to whatever receives the message.
        /// </summary>
        public void ExecuteNextSlideCommand()
        {
            MessengerHelper.BroadcastMessage(new ToolbarMessage
            {
                Action = ToolbarAction.Next
            });
        }

        public RelayCommand PreviousSlideCommand { get; private set; }
        public void ExecutePreviousSlideCommand()
        {
            MessengerHelper.BroadcastMessage(new ToolbarMessage
            {
                Action = ToolbarAction.Previous
            });
        }

        public RelayCommand HideToolbarCommand { get; private set; }
        /// <summary>
        /// This changes local state only and sends no message, so nothing outside this view model
        /// learns that the toolbar is hidden.
        /// </summary>
        public void ExecuteHideToolbarCommand()
        {
            this.HideCalvoDorToolbar = true;
        }

        public RelayCommand ShowToolbarCommand { get; private set; }
        public void ExecuteShowToolbarCommand()
        {
            this.HideCalvoDorToolbar = false;
        }

        public RelayCommand LeaderBoardCommand { get; private set; }
        public void ExecuteLeaderBoardCommand()
        {
            // Like the commands below, this carries no data beyond its Action value.
            MessengerHelper.BroadcastMessage(new ToolbarMessage { Action = ToolbarAction.Leaderboard });
        }

        public RelayCommand QuickPollCommand { get; private set; }
        public void ExecuteQuickPollCommand()
        {
            MessengerHelper.BroadcastMessage(new ToolbarMessage { Action = ToolbarAction.QuickPoll });
        }

        public RelayCommand PickNameCommand { get; private set; }
        public void ExecutePickNameCommand()
        {
            MessengerHelper.BroadcastMessage(new ToolbarMessage { Action = ToolbarAction.PickName });
        }

        public RelayCommand EndSlideShowCommand { get; private set; }
        public void ExecuteEndSlideShowCommand()
        {
            MessengerHelper.BroadcastMessage(new ToolbarMessage { Action = ToolbarAction.EndSlideShow });
        }
        #endregion
    }
}
