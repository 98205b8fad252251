/*
 * Shows a countdown or stopwatch driven by timer messages from the messenger, redrawing on every
 * WPF render frame. A TimerDataMessage clears the previous subscription, records the start time
 * and base duration, and then does one of two things: it hooks UpdateUI to
 * CompositionTarget.Rendering, or, when paused, draws a single frame and stays unhooked. UpdateUI
 * works out elapsed time from the wall clock rather than by counting ticks, formats it as mm:ss or
 * hh:mm:ss and widens the display when hours are shown. When a countdown reaches zero, UpdateUI
 * unhooks itself and posts a timer-expired payload through the web view service, which
 * SetTimerWebViewService must have supplied beforehand.
 */
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows.Media;

namespace CalvoDor2.Controls.ViewModel
{
    public class TimerControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Only one of the two is true once a message has been handled; _isStopWatch is private,
        /// while IsTimer is exposed for binding.
        /// </summary>
        bool _isTimer, _isStopWatch;

        /// <summary>
        /// Base duration from the message: the time remaining for a countdown, or the time already
        /// elapsed for a stopwatch.
        /// </summary>
        TimeSpan _time;
        /// <summary>
        /// Last value shown; it goes negative when a countdown frame lands past zero.
        /// </summary>
        TimeSpan _currentTime;
        DateTime _startTime;

        IShowWebViewService _timerWebViewService;
        #region "Observer property"
        string _timeValue;
        bool _isTimerApproachingZero;
        public string TimeValue
        {
            get { return _timeValue; }
            set
            {
                _timeValue = value;
                RaisePropertyChanged(() => TimeValue);
            }
        }

        public bool IsTimerApproachingZero
        {
            get { return _isTimerApproachingZero; }
            set
            {
                _isTimerApproachingZero = value;
                RaisePropertyChanged(() => IsTimerApproachingZero);
            }
        }

        /// <summary>
        /// The cast truncates toward zero, so -0.4 s reports 0 and -1.2 s reports -1.
        /// </summary>
        public int CurrentTimeInSeconds
        {
            get
            {
                return (int)_currentTime.TotalSeconds;
            }
        }

        public bool IsTimer
        {
            get { return _isTimer; }
            set
            {
                _isTimer = value;
                RaisePropertyChanged(() => IsTimer);
            }
        }

        /// <summary>
        /// 55 for the mm:ss form and 82 when the hours field is added.
        /// </summary>
        double _timerWidth;
        public double TimerWidth
        {
            get { return _timerWidth; }
            set
            {
                _timerWidth = value;
                RaisePropertyChanged(() => TimerWidth);
            }
        }

        #endregion

        public TimerControlViewModel()
        {
            // Nothing ticks until the first TimerDataMessage arrives; until then the display reads
            // 00:00.
            MessengerInstance.Register<TimerDataMessage>(this, OnTimerDataMessageReceived);
            TimerWidth = 55;
            TimeValue = "00:00";
        }
        private void OnTimerDataMessageReceived(TimerDataMessage obj)
        {
            // Unhook first so that repeated messages never attach UpdateUI to Rendering more than
            // once.
            this.ResetEvents();
            IsTimer = false;
            _isStopWatch = false;

            var timerInfo = obj.Info;

            _startTime = DateTime.Now;
            if (timerInfo.IsTimer)
            {
                IsTimer = true;
                _time = TimeSpan.FromSeconds(timerInfo.TimeInSeconds);
            }
            else
            {
                // A stopwatch never sets the warning state, so clear any warning left over from an
                // earlier countdown.
                this.IsTimerApproachingZero = false;
                _isStopWatch = true;
                _time = TimeSpan.FromSeconds(timerInfo.TimeInSeconds);
            }

            // When paused, one frame is drawn at roughly the given time and nothing more runs
            // until the next message.
            if (timerInfo.IsPaused)
            {
                CompositionTarget.Rendering -= UpdateUI;
                UpdateUI(null, null);
            }
            else
            {
                CompositionTarget.Rendering += UpdateUI;
            }

        }

        private void UpdateUI(object sender, EventArgs e)
        {
            if (this._isStopWatch)
            {
                // Example: a base of 90 s plus 45 s since the message gives 135 s, shown as 02:15.
                var difference = DateTime.Now - _startTime;
                var stopWatchTime = _time + difference;
                String timeString;
                if (stopWatchTime.Hours > 0)
                {
                    timeString = string.Format("{0:00}:{1:00}:{2:00}", stopWatchTime.Hours, stopWatchTime.Minutes, stopWatchTime.Seconds);
                    TimerWidth = 82;
                }
                else
                {
                    timeString = string.Format("{0:00}:{1:00}", stopWatchTime.Minutes, stopWatchTime.Seconds);
                    TimerWidth = 55;
                }
                TimeValue = timeString;
                _currentTime = stopWatchTime;
            }


            if (IsTimer)
            {
                var difference = DateTime.Now - _startTime;
                // Example: a 300 s countdown with 296.5 s elapsed leaves 3.5 s, shown as 00:03 and
                // flagged as approaching zero.
                var expireTime = _time - difference;


                String timeString;

                if (expireTime.Hours > 0)
                {
                    timeString = string.Format("{0:00}:{1:00}:{2:00}", expireTime.Hours, expireTime.Minutes, expireTime.Seconds);
                    TimerWidth = 82;
                }
                else
                {
                    timeString = string.Format("{0:00}:{1:00}", expireTime.Minutes, expireTime.Seconds);
                    TimerWidth = 55;
                }
                TimeValue = timeString;


                _currentTime = expireTime;

                // Frames rarely land exactly on zero, so a negative remainder also counts as
                // expiry, and the display is forced back to 00:00.
                if (expireTime == TimeSpan.Zero || expireTime.TotalSeconds < 0)
                {
                    TimeValue = "00:00";
                    TimerWidth = 55;
                    CompositionTarget.Rendering -= UpdateUI;
                    // The payload holds the truncated remaining seconds and whether that value is
                    // exactly 0. It requires SetTimerWebViewService to have been called first.
                    _timerWebViewService.PostWebMessage(new RootPayload { Type = PayloadStatus.TimerExpiredMessage, Data = ActivityManager.Instance.ToJson((this.CurrentTimeInSeconds, this.CurrentTimeInSeconds == 0)) }, false, WebViewOpenMode.Window, NetworkStatus.Online, false, false);

                }
                else if (expireTime.TotalSeconds < 10)
                {
                    // The warning state turns on once less than 10 seconds remain.
                    IsTimerApproachingZero = true;
                }
                else
                {
                    this.IsTimerApproachingZero = false;
                }
            }
        }

        public void ResetEvents()
        {
            // Removing a handler that is not attached does nothing, so this can be called at any
            // time.
            CompositionTarget.Rendering -= this.UpdateUI;
        }

        /// <summary>
        /// Must be called before any countdown can expire, because expiry posts through this
        /// service.
        /// </summary>
        public void SetTimerWebViewService(IShowWebViewService timerWebViewService)
        {
            _timerWebViewService = timerWebViewService;
        }
    }
}
