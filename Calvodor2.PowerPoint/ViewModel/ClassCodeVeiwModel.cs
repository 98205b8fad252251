/*
 * A view model for a class-code label and a timer button, which sends each click as a payload to
 * one of two web view services. A class session update message sets IsConnected, and a slide show
 * message clears it. The timer view model is attached later through SetChildViewModel, and this
 * changes what a timer click sends. Before it is attached, a click only asks for timer info. After
 * that, the click first posts the child's current time, raises OnButtonClickEvent, and then queues
 * a reset of the child's events. UnRegisterMessages removes the two messenger registrations made
 * in the constructor.
 */
using System;
using System.Windows.Threading;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.ViewModel;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using Calvodor2.Logging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Calvodor2.PowerPoint.ViewModel
{
    public class ClassCodeVeiwModel : ViewModelBase
    {
        private IShowWebViewService _webViewService;
        private IShowWebViewService _timerWebViewService;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Stays null until SetChildViewModel runs, and it decides which branch
        /// ExecuteShowTimerViewCommand takes.
        /// </summary>
        private TimerControlViewModel _childControlViewModel;
        private bool _isConnected;
        private bool _showTimer;
        private bool _showClassCode;

        /// <summary>
        /// Raised only from the timer click, and only after a child view model has been set.
        /// </summary>
        public event EventHandler OnButtonClickEvent;

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                RaisePropertyChanged(() => IsConnected);
            }
        }
        public bool ShowTimer
        {
            get { return _showTimer; }
            set
            {
                _showTimer = value;
                RaisePropertyChanged(() => ShowTimer);
            }
        }

        public bool ShowClassCode
        {
            get { return _showClassCode; }
            set
            {
                _showClassCode = value;
                RaisePropertyChanged(() => ShowClassCode);
            }
        }


        public ClassCodeVeiwModel(IShowWebViewService webViewService, IShowWebViewService timewWebViewService,Dispatcher currentDispatcher, bool showClassCode)
        {
            LogService.LogDebug("Ctor: ClassCodeVeiwModel()");
            _webViewService = webViewService;
            _timerWebViewService = timewWebViewService;
            _dispatcher = currentDispatcher;
            ShowClassCode = showClassCode;
            ShowClassCodeViewCommand = new RelayCommand(ExecuteShowClassCodeViewCommand);
            ShowTimerViewCommand = new RelayCommand(ExecuteShowTimerViewCommand);
            // These registrations on the shared Messenger.Default stay active until
            // UnRegisterMessages is called.
            Messenger.Default.Register<SlideShowMessage>(this, OnSlideShowMessageReceived);
            Messenger.Default.Register<ClassSessionUpdatedMessage>(this, OnClassSessionUpdateMessageReceived);
        }

        /// <summary>
        /// Only the first update after a disconnect sets IsConnected and logs the class code; later
        /// updates do nothing until a slide show message clears the flag.
        /// </summary>
        private void OnClassSessionUpdateMessageReceived(ClassSessionUpdatedMessage obj)
        {
            if (!IsConnected)
            {
                IsConnected = true;
                if (ShowClassCode)
                {
                    LogService.LogInfo("[S] Class code label appeared: " + obj.Session.ClassCode, true);
                }
            }
        }

        private void OnSlideShowMessageReceived(SlideShowMessage obj)
        {
            // Any slide show message clears the flag, so the next session update will log the
            // class code again when ShowClassCode is true.
            IsConnected = false;
        }

        public RelayCommand ShowClassCodeViewCommand { get; private set; }

        public void ExecuteShowClassCodeViewCommand()
        {
            LogService.LogInfo("[S] Clicked \"My Class\" label", true);
            _webViewService.PostWebMessage(new RootPayload
            {
                Type = PayloadStatus.INIT_GET_INFO
            }, true);
        }

        public RelayCommand ShowTimerViewCommand { get; private set; }

        public void ExecuteShowTimerViewCommand()
        {
            LogService.LogInfo("[S] Clicked \"Timer\" button", true);
            // With no child view model yet, the click only asks the timer web view for its initial
            // info.
            if (_childControlViewModel == null)
            {
                _timerWebViewService.PostWebMessage(
                    new RootPayload
                    {
                        Type = PayloadStatus.TIMER_INIT_GET_INFO
                    }, true);
            }
            else
            {
                // The child's current time is posted with keepRunning false before a new info
                // request, so the timer view gets the time first.
                int currentTimeInSeconds = _childControlViewModel.CurrentTimeInSeconds;
                _timerWebViewService.PostWebMessage(
                    new RootPayload
                    {
                        Type = PayloadStatus.TIMER_STARTED,
                        Data = ActivityManager.Instance.ToJson(new {time= currentTimeInSeconds , keepRunning = false})
                    }, false);
                
                
                _timerWebViewService.PostWebMessage(
                    new RootPayload
                    {
                        Type = PayloadStatus.TIMER_INIT_GET_INFO,
                    }, true);

                OnButtonClickEvent?.Invoke(this, new EventArgs());
                // Because of the messenging service we need to unregister from everything before we send the message
                // However the queue on the webview might not have finished then so add the call to be executed last
                _dispatcher.BeginInvoke(new Action(() => { _childControlViewModel.ResetEvents();
                }));
            }
            
        }

        internal void SetChildViewModel(TimerControlViewModel childControlViewModel)
        {
            // Calling this again replaces the earlier child, and the new child is given the same
            // timer web view service.
            _childControlViewModel = childControlViewModel;
            // Now its hooked give the control access
            _childControlViewModel.SetTimerWebViewService(_timerWebViewService);
        }

        internal void UnRegisterMessages()
        {
            // If not unreg all the messages are hit each time the timer is called and click is done twice
            Messenger.Default.Unregister<SlideShowMessage>(this, OnSlideShowMessageReceived);
            // Both unregister calls pass the same handlers that were registered, so only this
            // instance's subscriptions are removed.
            Messenger.Default.Unregister<ClassSessionUpdatedMessage>(this, OnClassSessionUpdateMessageReceived);
        }
    }
}
