/*
 * Keeps the class code panel in step with the class session through messages on the default
 * Messenger. A start-session message stores the slides, clears the locked and full flags, and
 * posts a StartSession payload with the slide count and the audience slide viewer setting. Each
 * session update copies the code, counts and lock state, and recomputes IsFull against the user's
 * class limit unless the class is saved. Label color messages set CanChangeColor, while slideshow
 * messages and session refreshes force it to false.
 */
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Services;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace CalvoDor2.Controls.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class ClassCodePanelControlViewModel : ViewModelBase
    {
        IConfigService _configService;
        private List<Core.Model.Slide> _slides;
        IShowWebViewService _webViewService;

        private string _classCode;
        public string ClassCode
        {
            get => _classCode;
            set
            {
                _classCode = value;
                RaisePropertyChanged(() => ClassCode);
            }
        }

        private int _participantsCount;
        public int ParticipantsCount
        {
            get => _participantsCount;
            set
            {
                _participantsCount = value;
                RaisePropertyChanged(() => ParticipantsCount);
            }
        }

        private int _onlineParticipantCount;
        public int OnlineParticipantCount
        {
            get => _onlineParticipantCount;
            set
            {
                _onlineParticipantCount = value;
                RaisePropertyChanged(() => OnlineParticipantCount);
            }
        }


        private bool _isFull;
        public bool IsFull
        {
            get => _isFull;
            set
            {
                _isFull = value;
                RaisePropertyChanged(() => IsFull);
            }
        }
        private bool _isLocked;
        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                _isLocked = value;
                RaisePropertyChanged(() => IsLocked);
            }
        }

        private bool _canChangeColor;
        public bool CanChangeColor
        {
            get => _canChangeColor;
            set
            {
                _canChangeColor = value;
                RaisePropertyChanged(() => CanChangeColor);
            }
        }

        /// <summary>
        /// Emptied at the start of every session refresh.
        /// </summary>
        public List<Participant> Participants { get; set; }


        /// <summary>
        /// All four handlers are registered on Messenger.Default with no token and this instance as
        /// recipient. They therefore run for every untokened broadcast of these message types from
        /// the moment the view model is constructed.
        /// </summary>
        public ClassCodePanelControlViewModel(IConfigService configService, IShowWebViewService webViewService)
        {
            _configService = configService;
            _webViewService = webViewService;
            Participants = new List<Participant>();
            Messenger.Default.Register<StartSessionMessage>(this, OnStartSessionMessageReceived);
            Messenger.Default.Register<SlideShowMessage>(this, OnSlideShowMessageReceived);
            Messenger.Default.Register<ClassSessionUpdatedMessage>(this, OnClassSessionUpdateMessageReceived);
            Messenger.Default.Register<ChangeClassCodeLabelColorMessage>(this, OnChangeClassCodeLabelColorMessageReceived);
        }

        private void OnChangeClassCodeLabelColorMessageReceived(ChangeClassCodeLabelColorMessage obj)
        {
            CanChangeColor = obj.CanChangeColor;
        }

        /// <summary>
        /// A slideshow message always turns color changing off, whatever the last label color
        /// message set.
        /// </summary>
        private void OnSlideShowMessageReceived(SlideShowMessage obj)
        {
            CanChangeColor = false;
        }

        /// <summary>
        /// Copies the session values in order and always resets CanChangeColor to false.
        /// </summary>
        private void RefreshClassSession(Core.DTO.ClassSession session)
        {
            Participants.Clear();
            IsLocked = session.IsLocked;
            ClassCode = session.ClassCode;
            ParticipantsCount = session.ParticipantCount;
            OnlineParticipantCount = session.OnlineParticipantCount;
            CanChangeColor = false;

            // IsFull is recomputed only for classes that are not saved. For a saved class it keeps
            // whatever value it had before, for example false from StartSession.
            if (!session.IsSavedClass)
            {
                Update();
            }
        }

        private void OnClassSessionUpdateMessageReceived(ClassSessionUpdatedMessage obj)
        {
            RefreshClassSession(obj.Session);
        }

        private void OnStartSessionMessageReceived(StartSessionMessage obj)
        {
            _slides = obj.SlidesMessage.Slides;
            StartSession(obj.SlidesMessage.Slides);
        }

        /// <summary>
        /// Resets IsLocked and IsFull before any session update arrives, then tells the main web
        /// view to start the session. The slides list must not be null because its Count is read.
        /// </summary>
        private void StartSession(List<Core.Model.Slide> slides)
        {
            IsLocked = false;
            IsFull = false;

            Core.DTO.UserInfo userInfo = _configService.GetConfig().UserInfo;
            Presenter presenter = new Presenter()
            {
                Email = userInfo.User.Email
            };

            SlideDetail slideDetail = new SlideDetail()
            {
                TotalSlideCount = slides.Count,
                IsAudienceSlideViewerEnabled = _configService.GetConfig().UserInfo.WebviewSettings.IsShowAudienceSlideViewer
            };
            // Only the total slide count and the audience viewer flag are sent, under the short
            // keys ts and ais. For example, 12 slides with the viewer enabled serialize as ts 12
            // and ais true.
            var startPayload = new { ts = slideDetail.TotalSlideCount, ais = slideDetail.IsAudienceSlideViewerEnabled };

            string jsonStart = ActivityManager.Instance.ToJson(startPayload);
            Core.DTO.RootPayload payloadStart = new Core.DTO.RootPayload()
            {
                Type = Core.Model.PayloadStatus.StartSession,
                Data = jsonStart
            };
            _webViewService.PostWebMessage(payloadStart, false);
        }

        /// <summary>
        /// IsFull becomes true once ParticipantsCount reaches the user's ClassLimit. With a limit
        /// of 30, 29 participants leaves it false, and 30 or more sets it true. A limit of 0 or
        /// less marks the class full even with no participants.
        /// </summary>
        private void Update()
        {
            IsFull = false;
            int limit = _configService.GetConfig().UserInfo.User.ClassLimit;
            if (ParticipantsCount >= limit)
            {
                IsFull = true;
            }
        }
    }
}
