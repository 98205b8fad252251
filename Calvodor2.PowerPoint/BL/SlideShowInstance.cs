/*
 * Manages one running slide show: it holds the slide show window and the web view services, starts
 * the backend session, builds the overlay service, and tears everything down at exit. The calls
 * must run in order: the constructor, then Init, which creates the STA helper and the activities
 * web view service and sets the slide manager, then Initialize, which builds the timer service and
 * SlideShowOverlaysService from those fields. Timer show and hide requests arrive through the
 * OnShowTimer event and are forwarded to the overlays. At exit, DisposeAll saves the config and
 * disposes the overlays under a 7-second limit, and DisposeWebview releases the web view services.
 */
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Services;
using Calvodor2.PowerPoint.Services.Activities;
using Calvodor2.PowerPoint.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using Color = System.Drawing.Color;
using ShapeType = Microsoft.Office.Core.MsoShapeType;
using View = System.Windows.Forms.View;

namespace Calvodor2.PowerPoint.BL
{
	public class SlideShowInstance
	{
		SlideShowOverlaysService _slideShowOverlaysService;
		ActivitiesWebViewService _activitiesWebViewService;
		TimerWebViewService _timerWebViewService;
		ISlideShowBackendService _slideShowBackendService;
		SlideManagerService _slideManagerService;
		IShowWebViewService _showWebViewService;
		IShowWebViewService _iTimerWebViewService;
		STAHelper _staHelper;
		private readonly SlideShowWindow _slideShowWindow;
		private readonly PptEventsWrapper _pptEventsWrapper;
		private readonly IConfigService _configService;
		private readonly string _pptName;
		private bool _showClassCode;
		private bool _showToolbar;
		private bool _disableInkOverlay;
		private bool _isShowAudienceSlideViewer;
		private readonly string _sessionId;

		/// <summary>
		/// Reads the window handle through ComSafeExecutor with one retry after 200 ms and a
		/// window-validity check, passing IntPtr.Zero as the alternative result.
		/// </summary>
		public IntPtr HWND => CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
			() => (IntPtr)_slideShowWindow.HWND,
			() => IntPtr.Zero,
			"Get SlideShowWindow.HWND",
			PptMode.Live,
			CpModule.Backend,
			retryCount: 1,
			delayMs: 200,
			isWindowValid: () => Helpers.PowerpointUtility.IsSlideShowWindowValid(_slideShowWindow));

		/// <summary>
		/// Stores its arguments and resolves IConfigService from SimpleIoc and does nothing else;
		/// no overlay or web view service exists until Init and Initialize run.
		/// </summary>
		public SlideShowInstance(
			SlideShowWindow slideShowWindow, 
			PptEventsWrapper pptEventsWrapper,
			IShowWebViewService showWebViewService, 
			IShowWebViewService iTimerWebViewService, 
			string pptName, 
			bool showClassCode, 
			bool showToolbar, 
			bool disableInkOverlay,
			string sessionId)
		{
			LogService.LogDebug("Ctor: SlideShowInstance()");

			_pptName = pptName;
			_slideShowWindow = slideShowWindow;
			_pptEventsWrapper = pptEventsWrapper;
			_showWebViewService = showWebViewService;
			_iTimerWebViewService = iTimerWebViewService;
			_showClassCode = showClassCode;
			_showToolbar = showToolbar;
			_disableInkOverlay = disableInkOverlay;
			_sessionId = sessionId;
			_configService = SimpleIoc.Default.GetInstance<IConfigService>();
		}

		public SlideShowOverlaysService SlideShowOverlaysService => _slideShowOverlaysService;

		/// <summary>
		/// Requires Init to have run first, because _slideManagerService, _staHelper and
		/// _activitiesWebViewService are set there. A failure is logged by both the inner and the
		/// outer handler and then rethrown to the caller.
		/// </summary>
		public async Task Initialize()
		{
			try
			{
				// Initialize TimerWebViewService
				_timerWebViewService = new TimerWebViewService(_iTimerWebViewService, _pptName);
				// This subscription is removed in DisposeWebview before the timer service is
				// disposed.
				_timerWebViewService.OnShowTimer += OnShowTimer;

				// Pass TimerWebViewService to SlideShowOverlaysService
				_slideShowOverlaysService = new SlideShowOverlaysService(
					_slideShowWindow,
					_showWebViewService,
					_iTimerWebViewService,
					_configService,
					_pptEventsWrapper,
					_activitiesWebViewService,
					_timerWebViewService,
					_showClassCode,
					_showToolbar,
					_disableInkOverlay,
					_pptName,
					_slideManagerService,
					_sessionId);

				// The slide manager gets its reference to the overlay service before that service
				// initializes.
				_slideManagerService.SetSlideShowOverlaysService(_slideShowOverlaysService);

				try
				{
					await _slideShowOverlaysService.Initialize(_staHelper);
				}
				catch (COMException comEx)
				{
					LogService.LogError("COM exception during SlideShowOverlaysService initialization", comEx);
					throw;
				}
				catch (Exception ex)
				{
					LogService.LogError("Failed to initialize SlideShowOverlaysService", ex);
					throw;
				}
			}
			catch (COMException comEx)
			{
				LogService.LogError("COM exception in SlideShowInstance.Initialize", comEx);
				throw;
			}
			catch (Exception ex)
			{
				LogService.LogError("Failed to initialize SlideShowInstance", ex);
				throw;
			}
		}

		/// <summary>
		/// Creates the STA helper named OverlaySTA that Initialize later passes on, then registers
		/// the window and services with the backend service. It starts the slide show with the
		/// presentation's slide count, read with 0 as the alternative. Exceptions from reading the
		/// count or starting the show are only logged, so Init returns normally even if the show
		/// did not start.
		/// </summary>
		public void Init(SlideManagerService slideManagerService, bool isShowAudienceSlideViewer)
		{
			LogService.LogDebug("Initializing slideshow instance");
			_staHelper = new STAHelper();
			_staHelper.Setup("OverlaySTA");
			_slideManagerService = slideManagerService;
			_isShowAudienceSlideViewer = isShowAudienceSlideViewer;

			_activitiesWebViewService = new ActivitiesWebViewService(_showWebViewService, _pptName);
			_slideShowBackendService = SimpleIoc.Default.GetInstance<ISlideShowBackendService>();
			_slideShowBackendService.RegisterServices(_slideShowWindow, _showWebViewService, _slideManagerService, _pptName);
			try
			{
				var currentSlide = CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
					() => _slideShowWindow.Presentation.Slides.Count,
					() => 0,
					"Get Presentation.Slides.Count",
					PptMode.Live,
					CpModule.Backend,
					retryCount: 1,
					delayMs: 200,
					isWindowValid: () => Helpers.PowerpointUtility.IsSlideShowWindowValid(_slideShowWindow));
				_slideShowBackendService.StartSlideShow(currentSlide, _isShowAudienceSlideViewer);
			}
			catch (Exception ex)
			{
				LogService.LogDebug(ex.ToString());
			}
		}

		public void ShowOverlays()
		{
			LogService.LogDebug("ShowOverlays");
			// Only COM exceptions are swallowed here; any other exception reaches the caller.
			try
			{
				_slideShowOverlaysService.ShowOverlays();
			}
			catch (COMException comEx)
			{
				LogService.LogDebug(comEx.ToString());
			}
		}

		private void OnShowTimer(object sender, bool show)
		{
			LogService.LogDebug("OnShowTimer");
			if (show)
			{
				_slideShowOverlaysService.ShowTimer();
			}
			else
			{
				_slideShowOverlaysService.HideTimer();
			}
		}

		public async Task DisposeAll(Presentation Pres)
		{
			LogService.LogDebug("DisposeAll");
			// The slide manager is released and the config saved before the overlays are disposed,
			// so both happen even if disposal hangs or fails.
			_slideManagerService = null;
			SaveExitTimeSettings();
			
			try
			{
				if(_slideShowOverlaysService != null)
				{
					LogService.LogDebug("[SLIDESHOW_EXIT] Starting slideshow disposal with 7-second timeout protection");
					
					// CRITICAL: Wrap overlay disposal in timeout protection to prevent PowerPoint hanging
					using (var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(7)))
					{
						var disposalTask = _slideShowOverlaysService.DisposeOverlays(Pres);
						var timeoutTask = System.Threading.Tasks.Task.Delay(7000, cts.Token);
						
						// WhenAny races disposal against a 7-second delay. If the delay wins, the
						// disposal task keeps running unawaited and the method goes on to clear
						// the overlay service; if disposal wins, awaiting it again rethrows its
						// exception into the catch below.
						var completedTask = await System.Threading.Tasks.Task.WhenAny(disposalTask, timeoutTask);
						
						if (completedTask == disposalTask)
						{
							await disposalTask; // Ensure any exceptions are propagated
							LogService.LogDebug("[SLIDESHOW_EXIT] Slideshow disposal completed successfully within timeout");
						}
						else
						{
							LogService.LogWarning("[SLIDESHOW_EXIT] Slideshow disposal timeout after 7 seconds - forcing exit to prevent hang");
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogService.LogError("Failed to dispose overlays properly.", ex);
			}

			// The field is cleared whether disposal finished, timed out or threw, so later
			// CloseAllWindows and CloseActivityViewAndLabel calls do nothing.
			_slideShowOverlaysService = null;
		}

		internal async Task CloseAllWindows()
		{
			// All exceptions are logged and swallowed here, unlike CloseActivityViewAndLabel,
			// which lets them propagate.
			try
			{
				LogService.LogDebug("CloseAllWindows");
				if (_slideShowOverlaysService != null)
				{
					await _slideShowOverlaysService.CloseAllWindows();
				}
			}
			catch (Exception ex)
			{
				LogService.LogDebug(ex.ToString());
			}
		}

		internal async Task CloseActivityViewAndLabel()
		{
			LogService.LogDebug("CloseActivityViewAndLabel");
			if (_slideShowOverlaysService != null)
			{
				await _slideShowOverlaysService.CloseActivityViewAndLabel();
			}
		}

		public void DisposeWebview()
		{
			LogService.LogDebug("DisposeWebview");

			if(_activitiesWebViewService != null)
			{
				_activitiesWebViewService.Dispose();
				_activitiesWebViewService = null;
			}

			if (_timerWebViewService != null)
			{
				// Unsubscribing before Dispose keeps a late timer event from reaching OnShowTimer.
				_timerWebViewService.OnShowTimer -= OnShowTimer;
				_timerWebViewService.Dispose();
				_timerWebViewService = null;
			}

			_iTimerWebViewService?.CloseWebView();
			_iTimerWebViewService = null;
		}

		private void SaveExitTimeSettings()
		{
			LogService.LogDebug("SaveExitTimeSettings");
			// Runs before overlay disposal in DisposeAll, so the config is written even when that
			// disposal times out.
			_configService.SaveConfig();
		}

		internal void SyncWebviewState(SyncWebviewInstanceMessage syncWebviewInfo)
		{
			var data = new RootPayload
			{
				Type = PayloadStatus.SYNC_WEBVIEW_INSTANCE_INFO,
				Data = syncWebviewInfo.Data
			};

			// Toolbar messages skip the timer web view and Timer messages skip the show web view;
			// every other type goes to both, and a null service is skipped.
			if (syncWebviewInfo.WebViewType != WebviewInstanceType.Toolbar)
			{
				_iTimerWebViewService?.PostWebMessage(data);
			}
			
			if (syncWebviewInfo.WebViewType != WebviewInstanceType.Timer)
			{
				_showWebViewService?.PostWebMessage(data);
			}
		}
	}
}
