/*
 * Connects an activities web page to the presentation add-in in both directions. The constructor
 * subscribes to the web view's incoming messages and to two Messenger messages, and Dispose
 * removes all four subscriptions. Each page message is a JSON RootPayload whose Type picks one
 * branch, which can hide or focus the web view, change ActivityManager flags or the shared config,
 * or turn Data into a typed message broadcast to the rest of the add-in. The Show methods go the
 * other way, posting a RootPayload that holds a Type, and for the AI quiz JSON data, to the web
 * view.
 */
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using Calvodor2.Logging;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Calvodor2.PowerPoint.Services.Activities
{
    public class ActivitiesWebViewService
    {
        /// <summary>
        /// Web view wrapper that both raises incoming page messages and receives every outgoing
        /// post; Dispose detaches from this same instance.
        /// </summary>
        private IShowWebViewService _showWebViewService;
        /// <summary>
        /// Passed as the second argument to most broadcasts; the SignalRNotConnected,
        /// ClassSessionUpdated and ChangeClassCodeLabelColor broadcasts are sent without it.
        /// </summary>
        private string _pptName;

        public ActivitiesWebViewService(IShowWebViewService showWebViewService, string pptName)
        {
            _showWebViewService = showWebViewService;
            _pptName = pptName;
            // The handler is attached and then RegisterEvent is called; Dispose reverses both with
            // -= and UnRegisterEvent.
            _showWebViewService.WebMessageReceived += WebMessageReceived;
            _showWebViewService.RegisterEvent();
            // A LeaderboardMessage posts the same non-edit-mode leaderboard request as the page's
            // ShowLeaderBoard type, and the message's content is ignored.
            Messenger.Default.Register<LeaderboardMessage>(this, obj => ShowLeaderboard(false));
            Messenger.Default.Register<ToolbarMessage>(this, OnToolbarMessageReceived);
        }

        public string PptName => _pptName;

        /// <summary>
        /// Parses the whole message as a RootPayload and dispatches on Type in one else-if chain,
        /// so at most one branch runs per message. The form of Data depends on Type: JSON for some
        /// types, and a plain id, number, word or address for others.
        /// </summary>
        private void WebMessageReceived(CoreWebView2WebMessageReceivedEventArgs e)
        {
            RootPayload request = JsonConvert.DeserializeObject<RootPayload>(e.TryGetWebMessageAsString());

            // Whiteboard, log, JS-error and countdown messages are not logged in full. Whiteboard
            // logs only its type, because its Data carries the encoded image.
            bool shouldLogRequest = true;
            if (request.Type == PayloadStatus.InsertWhiteboard)
            {
                LogService.LogDebug($"Webview: {_showWebViewService.WebViewName} ReceivedWebMessage: InsertWhiteboard");

                shouldLogRequest = false;
            }

            else if (request.Type == PayloadStatus.Logs || request.Type == PayloadStatus.WebviewJsError)
                shouldLogRequest = false;

            else if (request.Type == PayloadStatus.ShowCountDown)
                shouldLogRequest = false;

            if (shouldLogRequest)
                LogService.LogDebug($"Webview: {_showWebViewService.WebViewName} ReceivedWebMessage: {e.TryGetWebMessageAsString()}");

            // HideWebPanel returns early and is the only branch outside the main chain.
            if (request.Type == PayloadStatus.HideWebPanel)
            {
                _showWebViewService.HideWebView();
                return;
            }

            //Activities Page
            if (request.Type == PayloadStatus.CloseSubmissionsAdvance)
            {
                // Data is JSON carrying ActivityId and HasResponses. Every CloseSubmissionMessage
                // built in this handler sets RestoreWebView to false.
                var data = JsonConvert.DeserializeObject<CloseSubmissionInfo>(request.Data);
                CloseSubmissionMessage message = new CloseSubmissionMessage
                {
                    ActivityId = data.ActivityId,
                    HasResponses = data.HasResponses,
                    RestoreWebView = false
                };
                MessengerHelper.BroadcastMessage(message, _pptName);
            }
            else if (request.Type == PayloadStatus.RestartActivity)
            {
                // The page's NewActivityId becomes RestartActivityId, sent alongside the old
                // ActivityId.
                var data = JsonConvert.DeserializeObject<RestartActivityInfo>(request.Data);
                RestartActivityMessage message = new RestartActivityMessage
                {
                    ActivityId = data.ActivityId,
                    RestartActivityId = data.NewActivityId
                };
                MessengerHelper.BroadcastMessage(message, _pptName);
            }
            else if (request.Type == PayloadStatus.ResetActivityAdvance)
            {
                // Here Data is the raw activity id, not JSON. The close-submission broadcast goes
                // out before the reset broadcast, and only then is the activity flag cleared and
                // the web view hidden.
                CloseSubmissionMessage closeSubmissionMessage = new CloseSubmissionMessage
                {
                    ActivityId = request.Data,
                    RestoreWebView = false
                };
                MessengerHelper.BroadcastMessage(closeSubmissionMessage, _pptName);

                ResetActivityMessage message = new ResetActivityMessage
                {
                    ActivityId = request.Data
                };
                MessengerHelper.BroadcastMessage(message, _pptName);

                ActivityManager.Instance.IsThereAnyActivity = false;
                _showWebViewService.HideWebView();
            }
            else if (request.Type == PayloadStatus.DeleteActivity)
            {
                // Follows the same sequence as ResetActivityAdvance, but Data is JSON, and the
                // window stays open when KeepWindowOpen is true.
                var data = JsonConvert.DeserializeObject<ResetActivityInfo>(request.Data);

                CloseSubmissionMessage closeSubmissionMessage = new CloseSubmissionMessage
                {
                    ActivityId = data.ActivityId,
                    RestoreWebView = false
                };
                MessengerHelper.BroadcastMessage(closeSubmissionMessage, _pptName);

                ResetActivityMessage message = new ResetActivityMessage
                {
                    ActivityId = data.ActivityId
                };
                MessengerHelper.BroadcastMessage(message, _pptName);

                ActivityManager.Instance.IsThereAnyActivity = false;

                if (!data.KeepWindowOpen)
                    _showWebViewService.HideWebView();
            }
            else if (request.Type == PayloadStatus.SignalRNotConnected)
            {
                MessengerHelper.BroadcastMessage(new SignalRNotConnectedMessage());
            }
            else if (request.Type == PayloadStatus.ClassSessionUpdated)
            {
                // The session update is broadcast first. NewQnaCount is then written into the
                // shared config before the Q&A broadcast, so the config already holds the new
                // count when UpdateQnAMessage is sent.
                var sessionInfo = JsonConvert.DeserializeObject<ClassSession>(request.Data);

                MessengerHelper.BroadcastMessage(new ClassSessionUpdatedMessage { Session = sessionInfo });

                var config = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig();
                config.QnACount = sessionInfo.NewQnaCount;
                MessengerHelper.BroadcastMessage(new UpdateQnAMessage { Count = sessionInfo.NewQnaCount }, _pptName);
            }
            else if (request.Type == PayloadStatus.ShowCountDown)
            {
                // Data is the number of seconds as a plain integer string, for example "90";
                // int.Parse throws a FormatException on any other text.
                MessengerHelper.BroadcastMessage(new SyncCountDownMessage { RemainingSeconds = int.Parse(request.Data) }, _pptName);
            }
            else if (request.Type == PayloadStatus.ShowLeaderBoard)
            {
                ShowLeaderboard(false);
            }
            else if (request.Type == PayloadStatus.ParticipantCountUpdate)
            {
                // Data is the participant count as a plain integer string.
                MessengerHelper.BroadcastMessage(new UpdateParticipantCountMessage { Count = int.Parse(request.Data) }, _pptName);
            }
            else if (request.Type == PayloadStatus.VotingAction)
            {
                // Only the exact, case-sensitive string "start" means Started. Any other Data,
                // such as "Start" or "stop", maps to Stopped.
                var votingAction = request.Data.Equals("start") ? VotingAction.Started : VotingAction.Stopped;
                MessengerHelper.BroadcastMessage(new VotingActionMessage { VotingAction = votingAction }, _pptName);
            }
            else if (request.Type == PayloadStatus.InsertWhiteboard)
            {
                // The web view is hidden before the encoded image is passed on for insertion.
                _showWebViewService.HideWebView();
                MessengerHelper.BroadcastMessage(new InsertWhiteboardMessage { EncodedImage = request.Data }, _pptName);
            }
            else if (request.Type == PayloadStatus.InsertSmartShapeAfterDelay)
            {
                MessengerHelper.BroadcastMessage(new InsertSlideMessage { Data = request.Data }, _pptName);
            }
            else if (request.Type == PayloadStatus.AiQuizInsertSmartShapeAfterDelay)
            {
                MessengerHelper.BroadcastMessage(new InsertAiQuizSlideMessage { Data = request.Data }, _pptName);
                // After the AI quiz slide insertion is broadcast, focus returns to the web view
                // window.
                _showWebViewService.FocusWebViewWindow();
            }
            else if (request.Type == PayloadStatus.WindowLoadFailed)
            {
                // Marks the session as not started before asking for the slideshow to start again.
                // ReconnectPresenter checks this same flag.
                ActivityManager.Instance.IsSessionStarted = false;
                MessengerHelper.BroadcastMessage(new StartSlideshowAgainMessage(), _pptName);
            }
            else if (request.Type == PayloadStatus.ReconnectPresenter)
            {
                // Reconnect is ignored while the flag is false, for example after a
                // WindowLoadFailed message.
                if (ActivityManager.Instance.IsSessionStarted)
                {
                    MessengerHelper.BroadcastMessage(new ChangeClassCodeLabelColorMessage { CanChangeColor = true });
                    MessengerHelper.BroadcastMessage(new ReconnectPresenterMessage(), _pptName);
                }
            }
            else if (request.Type == PayloadStatus.StartSurvey)
            {
                // Only an absolute http or https address is opened with ProcessHelper.Start. A
                // relative path or a file or mailto address is only logged.
                if (Uri.TryCreate(request.Data, UriKind.Absolute, out Uri surveyUri)
                    && (surveyUri.Scheme == Uri.UriSchemeHttps || surveyUri.Scheme == Uri.UriSchemeHttp))
                    ProcessHelper.Start(request.Data);
                else
                    LogService.LogDebug($"Webview: {_showWebViewService.WebViewName} StartSurvey ignored: not a web address");
            }
            else if (request.Type == PayloadStatus.BackToActivity)
            {
                MessengerHelper.BroadcastMessage(new BackToActivityMessage(), _pptName);
            }
            else if (request.Type == PayloadStatus.NavigateToActivitySlide)
            {
                // Data is the raw activity id, not JSON.
                string activityId = request.Data;
                MessengerHelper.BroadcastMessage(new NavigateToActivitySlideMessage { ActivityId = activityId }, _pptName);
            }
            else if (request.Type == PayloadStatus.UploadedSlideInfo)
            {
                var uploadedSlideInfo = JsonConvert.DeserializeObject<UploadedSlideInfo>(request.Data);

                MessengerHelper.BroadcastMessage(new UploadedSlideInfoMessage { Info = uploadedSlideInfo }, _pptName);
            }
            else if (request.Type == PayloadStatus.SyncWebviewInstance)
            {
                // Tagged as Activities so receivers can tell it apart from the timer web view's
                // sync message, which is tagged Timer.
                MessengerHelper.BroadcastMessage(new SyncWebviewInstanceMessage { Data = request.Data, WebViewType = WebviewInstanceType.Activities }, _pptName);
            }
            else if (request.Type == PayloadStatus.CustomActivityEnded)
            {
                MessengerHelper.BroadcastMessage(new ResetToolbarActionsMessage(), _pptName);
            }
            else if (request.Type == PayloadStatus.SignInOnCrash)
            {
                _showWebViewService.HideWebView();
                MessengerHelper.BroadcastMessage(new SignInOnCrashMessage(), _pptName);
            }
            else if (request.Type == PayloadStatus.Logs)
            {
                // Page log text is logged under the web view name instead of the full payload.
                LogService.LogDebug($"{_showWebViewService.WebViewName}: {request.Data}");
            }
            else if (request.Type == PayloadStatus.WebviewJsError)
            {
                LogService.LogInfo(request.Data, true);
            }
            else if (request.Type == PayloadStatus.UpdateUser)
            {
                // Replaces the configured user with the page's copy but carries over the
                // previously stored password. If no user was stored before, the password is set to
                // null.
                var userInfo = JsonConvert.DeserializeObject<User>(request.Data);
                var config = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig();
                var password = config.UserInfo.User?.Password;

                config.UserInfo.User = userInfo;
                config.UserInfo.User.Password = password;
            }
        }

        /// <summary>
        /// Posts a LeaderboardUpdate request. It goes to the supplied wrapper, with extra
        /// arguments, only when isInEditMode is true and showWebViewService is not null; otherwise
        /// it goes to this service's own web view.
        /// </summary>
        internal void ShowLeaderboard(bool isInEditMode, IShowWebViewService showWebViewService = null)
        {
            RootPayload request = new RootPayload
            {
                Type = PayloadStatus.LeaderboardUpdate
            };

            if (isInEditMode && showWebViewService != null)
                showWebViewService.PostWebMessage(request, true, default, default, true);
            else
                _showWebViewService.PostWebMessage(request, true);
        }

        /// <summary>
        /// Maps three toolbar actions to posts; any other action is ignored.
        /// </summary>
        private void OnToolbarMessageReceived(ToolbarMessage obj)
        {
            if (obj.Action == ToolbarAction.Leaderboard) ShowLeaderboard(false);
            else if (obj.Action == ToolbarAction.QuickPoll) ShowQuickPoll();
            else if (obj.Action == ToolbarAction.PickName) ShowPickName();
        }

        internal void ShowPickName()
        {
            RootPayload request = new RootPayload
            {
                Type = PayloadStatus.PickName
            };
            _showWebViewService.PostWebMessage(request, true);
        }

        internal void ShowQuickPoll()
        {
            RootPayload request = new RootPayload
            {
                Type = PayloadStatus.QuickPoll
            };
            _showWebViewService.PostWebMessage(request, true);
        }

        internal void ShowWhiteboard()
        {
            RootPayload request = new RootPayload
            {
                Type = PayloadStatus.ShowCavasWhiteboard
            };
            _showWebViewService.PostWebMessage(request, true);
        }

        /// <summary>
        /// Reverses every subscription made in the constructor. Until it is called, this instance
        /// keeps handling page messages and Messenger broadcasts.
        /// </summary>
        public void Dispose()
        {
            _showWebViewService.WebMessageReceived -= WebMessageReceived;
            _showWebViewService.UnRegisterEvent();
            Messenger.Default.Unregister<LeaderboardMessage>(this);
            Messenger.Default.Unregister<ToolbarMessage>(this);
        }

        /// <summary>
        /// When no internet connection is detected, a NetworkNotConnected request is posted to the
        /// existing web view instead of opening the embedded browser, and nothing is awaited.
        /// </summary>
        internal async Task ShowEmbeddedBrowser(IntPtr handle)
        {
            if (!Utility.IsInternetConnectionAvailable())
            {
                RootPayload request = new RootPayload
                {
                    Type = PayloadStatus.NetworkNotConnected
                };
                _showWebViewService.PostWebMessage(request, true);
                return;
            }

            await _showWebViewService.OpenEmbeddedBrowser(handle);
        }

        internal void ShowAiQuiz(SlideInfo slideInfo, bool show = true)
        {
            // A null slideInfo is replaced by an empty SlideInfo, so Data always holds serialized
            // JSON. Unlike the other Show methods, which pass true, this one passes show through.
            RootPayload request = new RootPayload
            {
                Type = PayloadStatus.AiQuiz,
                Data = ActivityManager.Instance.ToJson(slideInfo ?? new SlideInfo())
            };

            _showWebViewService.PostWebMessage(request, show);
        }

        internal void ShowQnA()
        {
            RootPayload request = new RootPayload
            {
                Type = PayloadStatus.QnA
            };
            _showWebViewService.PostWebMessage(request, true);
        }
    }
}
