/*
 * Keeps one PowerPoint custom task pane per presentation, found by matching the pane control's
 * Name to the presentation's full name. AddPanel creates a hidden, right-docked pane for the
 * active presentation only when none matches yet. ShowTaskPane, UpdatePanel and
 * IsHelpDeskIsVisible look that pane up again on each call and act on its TaskPaneHost.
 * UpdateToken renames the pane after the presentation's full name changes, and Dispose tears down
 * the pane of a named presentation. Each COM access goes through ComSafeExecutor.Execute with a
 * fallback value and, mostly, a null-check condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calvodor2.Logging;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Services.Interfaces;
using Calvodor2.PowerPoint.Views;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.Helpers;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace Calvodor2.PowerPoint.Services
{
    public partial class TaskpaneService : ITaskpaneService
    {
        /// <summary>
        /// Holds the sign-in flag last passed to UpdatePanel.
        /// </summary>
        private bool _isSignedIn;
        /// <summary>
        /// Full name given to the most recently created pane; UpdateToken uses it as the old name
        /// to search for.
        /// </summary>
        private string _pptName;

        public TaskpaneService()
        {
            // Read once here, so every later lookup, add and remove works on this same collection;
            // if the read fails it is null, and the loops below then see an empty sequence.
            _customTaskPanes = ComSafeExecutor.Execute(
                () => Globals.ThisAddIn.CustomTaskPanes,
                () => null,
                "Get CustomTaskPanes (TaskpaneService)");
        }

        /// <summary>
        /// Returns the first pane whose control Name equals pptName, or null if none matches, the
        /// collection is null, or an exception is thrown (which is logged). An empty pptName means
        /// the active presentation, so calls without an argument act on whatever presentation is in
        /// front.
        /// </summary>
        private CustomTaskPane GetCurrentPane(string pptName = "")
        {
            try
            {
                if (string.IsNullOrEmpty(pptName))
                {
                    pptName = PptComSafe.GetActivePresentationFullNameSafe();
                }

                foreach (var customTaskPane in _customTaskPanes ?? Enumerable.Empty<CustomTaskPane>())
                {
                    // A pane whose Control is null counts as a non-match rather than failing the
                    // whole search.
                    var nameMatches = ComSafeExecutor.Execute(
                        () => customTaskPane.Control.Name == pptName,
                        () => false,
                        "Control.Name (GetCurrentPane)",
                        condition: () => customTaskPane?.Control != null);
                    if (nameMatches)
                    {
                        return customTaskPane;
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Renames every pane named oldName, not just the first, and passes the new name on to its
        /// host through UpdateToken.
        /// </summary>
        private void UpdateCurrentPane(string oldName, string newName)
        {
            foreach (var customTaskPane in _customTaskPanes ?? Enumerable.Empty<CustomTaskPane>())
            {
                var oldNameMatches = ComSafeExecutor.Execute(
                    () => customTaskPane.Control.Name == oldName,
                    () => false,
                    "Control.Name (UpdateCurrentPane)",
                    condition: () => customTaskPane?.Control != null);
                if (oldNameMatches)
                {
                    ComSafeExecutor.Execute(
                        () => customTaskPane.Control.Name = newName,
                        () => { },
                        "Control.Name set (UpdateCurrentPane)",
                        condition: () => customTaskPane?.Control != null);
                    // The name is read back from the control after the set above, so the host
                    // receives whatever Name the control holds at that point.
                    ComSafeExecutor.Execute(
                        () => ((TaskPaneHost)customTaskPane.Control).UpdateToken(customTaskPane.Control.Name),
                        () => { },
                        "UpdateToken (UpdateCurrentPane)",
                        condition: () => customTaskPane?.Control != null);
                }
            }
        }

        /// <summary>
        /// Does nothing if the active presentation already has a pane, so repeated calls never
        /// stack panes. Only COMException is caught here.
        /// </summary>
        public void AddPanel(
            IShowWebViewService showWebViewService,
            IShowWebViewService tutorialWebviewService,
            bool isSignedIn,
            string token)
        {
            try
            {
                var taskPane = GetCurrentPane();

                if (taskPane == null)
                {
                    AddPropertyPane(
                        showWebViewService,
                        tutorialWebviewService,
                        isSignedIn,
                        token);
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                LogService.LogDebug(ex.ToString());
            }
        }

        private void AddPropertyPane(
            IShowWebViewService showWebViewService,
            IShowWebViewService tutorialWebviewService,
            bool isSignedIn,
            string token)
        {
            // The final false argument is passed to the TaskPaneHost constructor as given.
            var taskPaneHost = new TaskPaneHost(
                showWebViewService,
                tutorialWebviewService,
                token,
                isSignedIn,
                false);
            taskPaneHost.AutoSize = true;
            // The Name must be set before the pane is added, because GetCurrentPane finds panes
            // only by this Name.
            taskPaneHost.Name = PptComSafe.GetActivePresentationFullNameSafe();
            _pptName = taskPaneHost.Name;

            // If the translation comes back empty, the literal title in the Add call is used
            // instead.
            var translatedTaskpaneTitle = TranslationHelper.Translate("lang_activity_common.lbl_taskpane_title");

            // When the collection is null or Add fails, propertyTaskPane stays null and each
            // setting below is skipped by its condition.
            var propertyTaskPane = ComSafeExecutor.Execute(
                () => _customTaskPanes.Add(
                    taskPaneHost,
                    string.IsNullOrEmpty(translatedTaskpaneTitle) ? "Fendelix CalvoDor" : translatedTaskpaneTitle),
                () => (CustomTaskPane)null,
                "CustomTaskPanes.Add (AddPropertyPane)",
                condition: () => _customTaskPanes != null);

            ComSafeExecutor.Execute(
                () => propertyTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight,
                () => { },
                "DockPosition set (AddPropertyPane)",
                condition: () => propertyTaskPane != null);

            ComSafeExecutor.Execute(
                () => propertyTaskPane.DockPositionRestrict =
                    MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange,
                () => { },
                "DockPositionRestrict set (AddPropertyPane)",
                condition: () => propertyTaskPane != null);

            // The pane starts hidden; ShowTaskPane(true) makes it visible later.
            ComSafeExecutor.Execute(
                () => propertyTaskPane.Visible = false,
                () => { },
                "Visible set (AddPropertyPane)",
                condition: () => propertyTaskPane != null);

            // DPI factors below 1.0 are raised to 1.0, so the pane is never narrower than the 370
            // base width.
            var dpi = Win32.GetMainWindowDpi();
            if (dpi < 1.0)
            {
                dpi = 1.0;
            }

            const double default_dim_width = 370;
            // Example: dpi 1.5 gives 555; dpi 1.25 gives 462.5, which the int cast truncates to
            // 462; dpi 0.8 is clamped to 1.0 and gives 370.
            var width = default_dim_width * dpi;
            ComSafeExecutor.Execute(
                () => propertyTaskPane.Width = (int)width,
                () => { },
                "Width set (AddPropertyPane)",
                condition: () => propertyTaskPane != null);
        }

        /// <summary>
        /// Acts on the active presentation's pane and returns silently, after a warning, if it has
        /// none.
        /// </summary>
        public void ShowTaskPane(bool show)
        {
            LogService.LogDebug($"[TaskPaneBlankDebug] ShowTaskPane called. show={show}");

            var propertyTaskPane = GetCurrentPane();
            if (propertyTaskPane == null)
            {
                LogService.LogWarning("[TaskPaneBlankDebug] ShowTaskPane - propertyTaskPane is null");
                return;
            }

            if (show)
            {
                // The diagnosis only runs when showing, and only when the control really is a
                // TaskPaneHost; hiding skips it.
                var taskPaneHostForDiagnosis = ComSafeExecutor.Execute(
                    () => propertyTaskPane.Control as TaskPaneHost,
                    () => (TaskPaneHost)null,
                    "Control as TaskPaneHost (ShowTaskPane diagnostic)",
                    condition: () => propertyTaskPane != null);
                if (taskPaneHostForDiagnosis != null)
                {
                    LogService.LogDebug("[TaskPaneBlankDebug] ShowTaskPane - Running diagnosis before showing pane");
                    taskPaneHostForDiagnosis.DiagnoseTaskPaneState();
                }
            }

            ComSafeExecutor.Execute(
                () => propertyTaskPane.Visible = show,
                () => { },
                "Visible set (ShowTaskPane)",
                condition: () => propertyTaskPane != null);
            LogService.LogDebug($"[TaskPaneBlankDebug] ShowTaskPane completed. show={show}");
        }

        /// <summary>
        /// Forwards the flags to the active pane's host. The sign-in flag is stored only after both
        /// the pane and its host are found, so an early return leaves _isSignedIn unchanged.
        /// </summary>
        public void UpdatePanel(
            bool isSignedIn,
            bool isHelp = false,
            bool isMoveableAsset = false,
            bool byActivityButton = false)
        {
            LogService.LogDebug(
                $"[TaskPaneBlankDebug] UpdatePanel called. isSignedIn={isSignedIn}, isHelp={isHelp}, " +
                $"isMoveableAsset={isMoveableAsset}, byActivityButton={byActivityButton}");

            var propertyTaskPane = GetCurrentPane();
            if (propertyTaskPane == null)
            {
                LogService.LogWarning("[TaskPaneBlankDebug] UpdatePanel - propertyTaskPane is null");
                return;
            }

            var taskPaneHost = ComSafeExecutor.Execute(
                () => propertyTaskPane.Control as TaskPaneHost,
                () => (TaskPaneHost)null,
                "Control as TaskPaneHost (UpdatePanel)",
                condition: () => propertyTaskPane != null);
            if (taskPaneHost == null)
            {
                LogService.LogWarning("[TaskPaneBlankDebug] UpdatePanel - TaskPaneHost is null");
                return;
            }

            _isSignedIn = isSignedIn;
            taskPaneHost.UpdateControls(isSignedIn, isHelp, isMoveableAsset, byActivityButton);
            LogService.LogDebug("[TaskPaneBlankDebug] UpdatePanel completed");
        }

        /// <summary>
        /// Looks up the pane by the given name rather than the active presentation, since the one
        /// being closed may no longer be active.
        /// </summary>
        public void Dispose(string pptName)
        {
            var propertyTaskPane = GetCurrentPane(pptName);
            if (propertyTaskPane == null)
            {
                return;
            }

            var taskPaneHost = ComSafeExecutor.Execute(
                () => propertyTaskPane.Control as TaskPaneHost,
                () => (TaskPaneHost)null,
                "Control as TaskPaneHost (Dispose)",
                condition: () => propertyTaskPane != null);
            // With no TaskPaneHost the method returns early and the pane stays in the collection.
            if (taskPaneHost == null)
            {
                return;
            }

            // The order is the webview first, then removal from the collection, then disposal of
            // the pane itself.
            taskPaneHost.DisposeWebview();
            ComSafeExecutor.Execute(
                () => _customTaskPanes.Remove(propertyTaskPane),
                () => { },
                "CustomTaskPanes.Remove (Dispose)",
                condition: () => _customTaskPanes != null && propertyTaskPane != null);
            ComSafeExecutor.Execute(
                () => propertyTaskPane.Dispose(),
                () => { },
                "Dispose (Dispose)",
                condition: () => propertyTaskPane != null);
            propertyTaskPane = null;
        }

        /// <summary>
        /// Returns false when the active presentation has no pane or its control is not a
        /// TaskPaneHost; otherwise it asks the host.
        /// </summary>
        public bool IsHelpDeskIsVisible()
        {
            var propertyTaskPane = GetCurrentPane();
            if (propertyTaskPane == null)
            {
                return false;
            }

            var taskPaneHost = ComSafeExecutor.Execute(
                () => propertyTaskPane.Control as TaskPaneHost,
                () => (TaskPaneHost)null,
                "Control as TaskPaneHost (IsHelpDeskIsVisible)",
                condition: () => propertyTaskPane != null);
            if (taskPaneHost == null)
            {
                return false;
            }

            return taskPaneHost.IsHelpDeskIsVisible();
        }

        public void UpdateToken(string fullName)
        {
            // The rename must search with the stored old name before _pptName is overwritten;
            // swapping these two lines would search for the new name and rename nothing.
            UpdateCurrentPane(_pptName, fullName);
            _pptName = fullName;
        }
    }
}
