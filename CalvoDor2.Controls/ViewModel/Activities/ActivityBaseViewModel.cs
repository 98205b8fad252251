/*
 * Holds per-activity settings for auto-close countdown, starting with the slide and minimizing the
 * window, and writes every change through to ActivityBase. Unless IsRefresh is set, each setter
 * also logs the choice and calls Activity.NotifyActivityChanged, so loading stored values with
 * IsRefresh on does not count as an edit. CountDownTime is stored in ActivityBase as seconds, with
 * TimeSelectedIndex choosing whether the entered number means seconds (0) or minutes. ActivityBase
 * must be set before any setter runs, and Activity too whenever IsRefresh is false.
 */
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using GalaSoft.MvvmLight;
using Calvodor2.Logging;

namespace CalvoDor2.Controls.ViewModel.Activities
{
    public class ActivityBaseViewModel : ViewModelBase
    {        
        /// <summary>
        /// The number in the unit chosen by TimeSelectedIndex, so it is not always seconds.
        /// </summary>
        int _countDownTime;
        int _timeSelectedIndex;
        bool _startWithSlide;
        bool _canMinimizeWindow;
        bool _canCountDown;
        bool _isCountDownDropDownOpen;

		public ActivityBase ActivityBase { get; internal set; }
        public Activity Activity { get; set; }
        public bool IsRefresh { get; set; }

        #region "Observer property"
        public int CountDownTime
        {
            get => _countDownTime;
            set
            {
                _countDownTime = value;
                // Reset first so that a value of 0 or less always clears the stored countdown.
                ActivityBase.CountDown = 0;
                if(CountDownTime > 0)
                {
                    // Example: 5 with index 1 stores 300 seconds, while 5 with index 0 stores 5.
                    ActivityBase.CountDown = TimeSelectedIndex == 0 ? CountDownTime : CountDownTime * 60;
                }

                if (!IsRefresh)
                {
                    if (CountDownTime > 0)
                    {
                        LogService.LogInfo($"Selected close submission after {(TimeSelectedIndex == 0 ? CountDownTime : CountDownTime * 60)} seconds");
                    }

                    Activity.NotifyActivityChanged();
                }
                RaisePropertyChanged(() => CountDownTime);
            }
        }

        public int TimeSelectedIndex
        { 
            get => _timeSelectedIndex;
            set
            {
                _timeSelectedIndex = value;
                RaisePropertyChanged(() => TimeSelectedIndex);
                // Running the CountDownTime setter again converts the existing number into the new
                // unit and notifies the activity.
                CountDownTime = CountDownTime;
            } 
        }
        

        public bool StartWithSlide
        {
            get => _startWithSlide;
            set
            {
                _startWithSlide = value;
                ActivityBase.StartWithSlide = value;
                if (!IsRefresh)
                {
                    LogService.LogInfo((StartWithSlide ? "Checked" : "Unchecked") + " \"Start with slide\"");
                    Activity.NotifyActivityChanged();
                }                    
                RaisePropertyChanged(() => StartWithSlide);
            }
        }

        public bool CanMinimizeWindow
        {
            get => _canMinimizeWindow;
            set
            {
                _canMinimizeWindow = value;
                ActivityBase.CanMinimize = value;
                if (!IsRefresh)
                {
                    LogService.LogInfo((CanMinimizeWindow ? "Checked" : "Unchecked") + " \"Minimize activity window\"");
                    Activity.NotifyActivityChanged();
                }
                RaisePropertyChanged(() => CanMinimizeWindow);
            }
        }

        public bool CanCountDown
        {
            get => _canCountDown;
            set
            {
                _canCountDown = value;
                // Every toggle closes the drop-down; it reopens below only when a user turns the
                // option on with no time set.
                IsCountDownDropDownOpen = false;
                if (!IsRefresh)
                {
                    LogService.LogInfo((CanCountDown ? "Checked" : "Unchecked") + " \"Auto close submission\"");
                }
                // Turning the option on with no time during a user edit opens the picker and
                // defaults to 15 seconds; during a refresh the zero time is left as it is.
                if (value && CountDownTime == 0)
                {
                    if (!IsRefresh)
                    {
                        IsCountDownDropDownOpen = true;
                        if(CountDownTime == 0)
                        {
                            CountDownTime = 15;
                            TimeSelectedIndex = 0;
                        }
                    }
                }
                else if (!value)
                {
                    // Turning the option off puts the time back to 0 and the unit to seconds;
                    // turning it on keeps a time already set.
                    CountDownTime = 0;
                    TimeSelectedIndex = 0;
                }
                // Written after the time is settled, so CountDown and CanCountDown agree before
                // listeners are notified.
                ActivityBase.CanCountDown = value; 
                if (!IsRefresh)
                {
                    Activity.NotifyActivityChanged();
                }
                RaisePropertyChanged(() => CanCountDown);
            }
        }
        
        public bool IsCountDownDropDownOpen
        {
            get => _isCountDownDropDownOpen;
            set
            {
                _isCountDownDropDownOpen = value;
                RaisePropertyChanged(() => IsCountDownDropDownOpen);
            }
        }
        #endregion
    }
}
