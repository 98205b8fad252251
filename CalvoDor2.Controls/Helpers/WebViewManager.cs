/*
 * Keeps a shared registry of web view objects, grouped by presentation name and then by each
 * view's Tag text, plus a separate flag per presentation saying whether its scripts have loaded.
 * Callers register views, rename a presentation's entries with the two Update…Key methods, and
 * release views for one presentation or for all of them through the cleanup methods. Every access
 * to either dictionary happens under padlock. Disposal paths take disposalLock first and then
 * padlock, always in that order, so two cleanups run one after another and cannot deadlock each
 * other. Views are disposed one at a time, and a failure on one view is logged and skipped.
 */
using CalvoDor2.Controls.Extensions;
using CalvoDor2.Controls.View;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalvoDor2.Controls.Helpers
{
    /// <summary>
    /// The shared object is reached through Instance, but the constructor is public. Any further
    /// objects share the static locks and hold their own dictionaries.
    /// </summary>
    public class WebViewManager
    {
        #region Fields
        // Synchronization lock for thread safety
        private static readonly object padlock = new object();

        // Singleton instance
        private static volatile WebViewManager instance = null;

        // Dictionary to hold WebView instances grouped by presentation name
        private Dictionary<string, Dictionary<string, WebView>> _webViewInstances =
          new Dictionary<string, Dictionary<string, WebView>>();

        // Dictionary to hold the JS loaded state per presentation name
        private Dictionary<string, bool> _webViewInstancesJsLoaded =
          new Dictionary<string, bool>();

        // Synchronization lock for disposal operations to ensure thread safety
        private static readonly object disposalLock = new object();

        // Delay between disposal operations
        private const int DisposalDelayMs = 10;
        #endregion

        #region Constructor & Instance
        public WebViewManager()
        { }

        public static WebViewManager Instance
        {
            get
            {
                // The first null check skips the lock once the object exists. The second check,
                // inside the lock, stops two threads that both saw null from each creating one.
                // The field is volatile so a thread outside the lock sees the finished object.
                if (instance == null)
                {
                    // padlock also guards every dictionary access below. Monitor locks are
                    // re-entrant, so a method already holding it can call
                    // RemoveWebViewInstanceJsLoaded, which takes it again on the same thread.
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = new WebViewManager();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Sets or overwrites the loaded flag, so two calls for one name keep only the last value.
        /// A null name makes ContainsKey throw ArgumentNullException, which is caught and logged,
        /// and nothing is stored.
        /// </summary>
        public void AddWebviewInstanceJsLoaded(string pptName, bool isJsLoaded)
        {
            Calvodor2.Logging.LogService.LogDebug("AddWebviewInstanceJsLoaded");
            lock (padlock)
            {
                try
                {
                    if (_webViewInstancesJsLoaded.ContainsKey(pptName))
                    {
                        _webViewInstancesJsLoaded[pptName] = isJsLoaded;
                    }
                    else
                    {
                        _webViewInstancesJsLoaded.Add(pptName, isJsLoaded);
                    }

                }
                catch (Exception ex)
                {
                    Calvodor2.Logging.LogService.LogDebug(ex.ToString());
                }
            }
        }

        /// <summary>
        /// The flag moves to the new name only when the old name is present; an unknown old name
        /// does nothing. A null old name makes ContainsKey throw ArgumentNullException, and this
        /// method does not catch it.
        /// </summary>
        public void UpdateWebViewInstanceJsLoadedKey(string old, string newKey)
        {
            lock (padlock)
            {
                if (_webViewInstancesJsLoaded.ContainsKey(old))
                {
                    _webViewInstancesJsLoaded.ChangeKey(old, newKey);
                }
            }
        }
        /// <summary>
        /// Returns the stored flag. It returns false when the name was never added, was removed, or
        /// is null; for null, the exception is caught and logged before falling through to false.
        /// False therefore does not tell "not loaded" from "unknown", and
        /// IsWebViewInstanceJsLoadedKeyExist answers the second question.
        /// </summary>
        public bool GetWebviewInstanceJsLoadedOrNot(string pptName)
        {
            Calvodor2.Logging.LogService.LogDebug("GetWebviewInstanceJsLoadedOrNot");
            lock (padlock)
            {
                try
                {
                    if (_webViewInstancesJsLoaded.ContainsKey(pptName))
                    {
                        return _webViewInstancesJsLoaded[pptName];
                    }
                }
                catch (Exception ex)
                {
                    Calvodor2.Logging.LogService.LogDebug(ex.ToString());
                }

                return false;
            }
        }

        /// <summary>
        /// Drops the flag for a presentation if it is present. The result is false on every path,
        /// whether or not a key was removed.
        /// </summary>
        public bool RemoveWebViewInstanceJsLoaded(string pptName)
        {
            Calvodor2.Logging.LogService.LogDebug("RemoveWebViewInstanceJsLoaded");
            lock (padlock)
            {
                try
                {

                    if (_webViewInstancesJsLoaded.ContainsKey(pptName))
                    {
                        _webViewInstancesJsLoaded.Remove(pptName);
                    }

                }
                catch (Exception ex)
                {
                    Calvodor2.Logging.LogService.LogDebug(ex.ToString());
                }

                return false;
            }
        }

        /// <summary>
        /// Tells whether a flag is stored for the name, whatever its value.
        /// </summary>
        public bool IsWebViewInstanceJsLoadedKeyExist(string pptName)
        {
            Calvodor2.Logging.LogService.LogDebug("RemoveWebViewInstanceJsLoaded");
            lock (padlock)
            {
                return _webViewInstancesJsLoaded.ContainsKey(pptName);
            }

        }



        /// <summary>
        /// Registers a view under its presentation, keyed by webView.Tag.ToString(). The first view
        /// for a presentation creates its inner dictionary. A later view with Tag text that is
        /// already present is ignored, so the first one registered stays. A null Tag makes ToString
        /// throw inside the try; the exception is logged and the collection is left unchanged.
        /// </summary>
        public void AddWebviewInstance(string pptName, WebView webView)
        {

            Calvodor2.Logging.LogService.LogDebug($"Adding webview instance to collection: {webView.Tag}");
            lock (padlock)
            {
                try
                {
                    if (_webViewInstances.TryGetValue(pptName, out var webviews))
                    {
                        if (!webviews.ContainsKey(webView.Tag.ToString()))
                        {
                            webviews.Add(webView.Tag.ToString(), webView);
                        }
                    }
                    else
                    {
                        _webViewInstances.Add(pptName, new Dictionary<string, WebView>() { { webView.Tag.ToString(), webView } });
                    }

                }
                catch (Exception ex)
                {
                    Calvodor2.Logging.LogService.LogDebug(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Renames a presentation's group of views. A null or empty name on either side returns at
        /// once, and an unknown old name does nothing. The loaded flag is kept in the other
        /// dictionary, so UpdateWebViewInstanceJsLoadedKey must also be called to keep the two in
        /// step.
        /// </summary>
        public void UpdateWebviewInstanceKey(string old, string newKey)
        {
            lock (padlock)
            {
                if (string.IsNullOrEmpty(old) || string.IsNullOrEmpty(newKey)) return;

                if (_webViewInstances.ContainsKey(old))
                {
                    _webViewInstances.ChangeKey(old, newKey);
                }
            }
        }

        /// <summary>
        /// Forgets one view without disposing it, so the caller still owns that object. The
        /// presentation's inner dictionary remains even after it becomes empty.
        /// </summary>
        public void RemoveWebviewInstance(string pptName, string webViewName)
        {
            Calvodor2.Logging.LogService.LogDebug($"Remove webview instance from collection: {webViewName}");
            lock (padlock)
            {
                if (_webViewInstances.TryGetValue(pptName, out var webviews))
                {
                    if (webviews.ContainsKey(webViewName))
                    {
                        webviews.Remove(webViewName);
                    }
                }

                // The flag belongs to the whole presentation, so removing any single view resets
                // GetWebviewInstanceJsLoadedOrNot to false for the views left in it. This also
                // runs when the presentation or view name was not found.
                RemoveWebViewInstanceJsLoaded(pptName);
            }
        }

        /// <summary>
        /// Disposes every view of one presentation, then drops its group and its loaded flag. Both
        /// locks are held for the whole run, including the pauses, so every other call into this
        /// manager waits. For example, five views mean at least 50 ms of sleeping before padlock is
        /// free. The group is removed even if some views failed, because each failure is caught
        /// inside the loop.
        /// </summary>
        public void WebviewCleanUpPerPresentation(string pptName)
        {
            Calvodor2.Logging.LogService.LogDebug($"Remove webview instaces collection per ppt: {pptName}");
            lock (disposalLock)
            {
                lock (padlock)
                {
                    try
                    {
                        if (_webViewInstances.TryGetValue(pptName, out var webviews))
                        {

                            Calvodor2.Logging.LogService.LogDebug($"Starting sequential disposal of {webviews.Count} WebViews for {pptName}");

                            // Create a copy of the dictionary to avoid enumeration issues during disposal
                            var webviewsCopy = new List<KeyValuePair<string, WebView>>(webviews);

                            foreach (var kvp in webviewsCopy)
                            {
                                try
                                {
                                    var webview = kvp.Value;
                                    var webviewName = kvp.Key;

                                    Calvodor2.Logging.LogService.LogDebug($"Disposing WebView: {webviewName}");

                                    SafeDisposeWebView(webview, webviewName);

                                    // Delay between disposal operations
                                    System.Threading.Thread.Sleep(DisposalDelayMs);
                                }
                                catch (Exception individualEx)
                                {
                                    Calvodor2.Logging.LogService.LogError($"Failed to dispose individual WebView: {kvp.Key}", individualEx, "WebviewCleanUpPerPresentation.IndividualDisposal");
                                    // Continue with next WebView instead of failing completely
                                }
                            }

                            // Remove the presentation from the collection after all WebViews are disposed
                            _webViewInstances.Remove(pptName);

                            Calvodor2.Logging.LogService.LogDebug($"Completed sequential disposal for {pptName}");
                        }

                        // This runs whether or not the presentation had views, so a flag stored
                        // without any views is cleared too.
                        RemoveWebViewInstanceJsLoaded(pptName);
                    }
                    catch (Exception ex)
                    {
                        Calvodor2.Logging.LogService.LogError("Remove webview instaces collection per ppt failed.", ex, "WebviewCleanUpPerPresentation");
                    }
                }
            }
        }

        /// <summary>
        /// Safely disposes a single WebView instance with proper error handling
        /// </summary>
        /// <param name="webview">The WebView to dispose</param>
        /// <param name="webViewName">Name of the WebView for logging</param>
        private void SafeDisposeWebView(WebView webview, string webViewName)
        {
            // A null entry is skipped without logging.
            if (webview == null) return;

            try
            {
                // Close the WebView window first if it's visible
                if (webview.IsVisible)
                {
                    try
                    {
                        // Close is tried only while the view is visible. Each step has its own
                        // try, so if Close throws, the warning is logged and Dispose below is
                        // still attempted.
                        webview.Close();
                    }
                    catch (Exception closeEx)
                    {
                        Calvodor2.Logging.LogService.LogDebug($"Warning: Failed to close WebView {webViewName}: {closeEx.Message}");
                    }
                }

                // Dispose the WebView content to release WebView2 resources
                try
                {
                    webview.Dispose();
                }
                catch (Exception disposeEx)
                {
                    Calvodor2.Logging.LogService.LogDebug($"Warning: Failed to dispose WebView {webViewName}: {disposeEx.Message}");
                }


            }
            catch (Exception ex)
            {
                // Neither inner step rethrows, so this handler only sees exceptions from outside
                // them, such as reading IsVisible.
                Calvodor2.Logging.LogService.LogError($"Critical error during WebView disposal: {webViewName}", ex, "SafeDisposeWebView");
                // Don't rethrow - we want to continue with other WebViews
            }
        }

        /// <summary>
        /// Disposes the views of every presentation, then empties both dictionaries. With two
        /// presentations holding 3 and 2 views, totalWebViews is 5, and the run sleeps at least 50
        /// ms while holding both locks. Failures are caught per view and per presentation, so one
        /// bad view or group does not stop the rest.
        /// </summary>
        public void WebviewCleanForAll()
        {
            Calvodor2.Logging.LogService.LogDebug("Clearing webview instances collection");
            lock (disposalLock)
            {
                lock (padlock)
                {
                    try
                    {
                        // Calculate total WebView count for logging
                        int totalWebViews = 0;
                        foreach (var webviews in _webViewInstances.Values)
                        {
                            totalWebViews += webviews.Count;
                        }

                        Calvodor2.Logging.LogService.LogDebug($"Starting sequential disposal of {totalWebViews} WebViews across all presentations");

                        // Create a copy of the presentation entries to avoid enumeration issues during disposal
                        var presentationEntries = new List<KeyValuePair<string, Dictionary<string, WebView>>>(_webViewInstances);

                        foreach (var presentationEntry in presentationEntries)
                        {
                            var pptName = presentationEntry.Key;
                            try
                            {
                                Calvodor2.Logging.LogService.LogDebug($"Disposing WebViews for presentation: {pptName}");

                                // Create a copy of the webviews dictionary for this presentation
                                var webviewsCopy = new List<KeyValuePair<string, WebView>>(presentationEntry.Value);

                                foreach (var kvp in webviewsCopy)
                                {
                                    try
                                    {
                                        var webview = kvp.Value;
                                        var webviewName = kvp.Key;

                                        Calvodor2.Logging.LogService.LogDebug($"Disposing WebView: {webviewName} from {pptName}");

                                        SafeDisposeWebView(webview, webviewName);

                                        // Delay between disposal operations
                                        System.Threading.Thread.Sleep(DisposalDelayMs);
                                    }
                                    catch (Exception individualEx)
                                    {
                                        Calvodor2.Logging.LogService.LogError($"Failed to dispose WebView {kvp.Key} from {pptName}", individualEx, "WebviewCleanForAll.IndividualDisposal");
                                        // Continue with next WebView instead of failing completely
                                    }
                                }
                            }
                            catch (Exception presentationEx)
                            {
                                Calvodor2.Logging.LogService.LogError($"WebviewCleanForAll failed for presentation: {pptName}", presentationEx, "WebviewCleanForAll.PresentationCleanup");
                                // Continue with next presentation instead of failing completely
                            }
                        }

                        Calvodor2.Logging.LogService.LogDebug("Completed sequential disposal for all presentations");
                    }
                    catch (Exception ex)
                    {
                        Calvodor2.Logging.LogService.LogError("WebviewCleanForAll failed.", ex, "WebviewCleanForAll");
                    }
                    finally
                    {
                        // Always clear the collections, even if some disposals failed
                        _webViewInstances.Clear();
                        // Being in finally, this clears flags for every presentation, including
                        // ones that never had a view registered, even when the loop above threw.
                        _webViewInstancesJsLoaded.Clear();

                        Calvodor2.Logging.LogService.LogDebug("Cleared WebView collections");
                    }
                }
            }
        }

        /// <summary>
        /// Asynchronous version of WebviewCleanUpPerPresentation that doesn't block the calling thread
        /// Use this method during presentation closing to prevent application hanging
        /// </summary>
        /// <param name="pptName">The presentation name to clean up</param>
        /// <returns>Task representing the async operation</returns>
        public async Task WebviewCleanUpPerPresentationAsync(string pptName)
        {
            Calvodor2.Logging.LogService.LogDebug($"Remove webview instaces collection per ppt (async): {pptName}");

            // Task.Run moves the walk over the views onto a thread-pool thread, so the caller's
            // thread is not blocked, but the same locks are taken and held there as in the
            // synchronous version. Each view is a window of its own thread, so its closing and
            // disposal are queued to that thread's dispatcher.
            // Every exception is caught inside the lambda, so the returned task always completes
            // without a fault.
            await Task.Run(() =>
            {
                lock (disposalLock)
                {
                    lock (padlock)
                    {
                        try
                        {
                            if (_webViewInstances.TryGetValue(pptName, out var webviews))
                            {
                                Calvodor2.Logging.LogService.LogDebug($"Starting async sequential disposal of {webviews.Count} WebViews for {pptName}");

                                // Create a copy of the dictionary to avoid enumeration issues during disposal
                                var webviewsCopy = new List<KeyValuePair<string, WebView>>(webviews);

                                foreach (var kvp in webviewsCopy)
                                {
                                    try
                                    {
                                        var webview = kvp.Value;
                                        var webviewName = kvp.Key;

                                        Calvodor2.Logging.LogService.LogDebug($"Disposing WebView (async): {webviewName}");

                                        // The pause after each view blocks the pool thread with
                                        // Task.Delay(...).Wait() instead of awaiting. C# does not
                                        // allow await inside a lock statement, so the held locks
                                        // could not span one.
                                        webview?.Dispatcher.BeginInvoke(new Action(() => SafeDisposeWebView(webview, webviewName)));

                                        // Delay between disposal operations
                                        System.Threading.Tasks.Task.Delay(DisposalDelayMs).Wait();
                                    }
                                    catch (Exception individualEx)
                                    {
                                        Calvodor2.Logging.LogService.LogError($"Failed to dispose individual WebView (async): {kvp.Key}", individualEx, "WebviewCleanUpPerPresentationAsync.IndividualDisposal");
                                        // Continue with next WebView instead of failing completely
                                    }
                                }

                                // Remove the presentation from the collection after all WebViews are disposed
                                _webViewInstances.Remove(pptName);

                                Calvodor2.Logging.LogService.LogDebug($"Completed async sequential disposal for {pptName}");
                            }

                            // As in the synchronous version, the flag is cleared even when the
                            // presentation had no views.
                            RemoveWebViewInstanceJsLoaded(pptName);
                        }
                        catch (Exception ex)
                        {
                            Calvodor2.Logging.LogService.LogError("Remove webview instaces collection per ppt failed (async).", ex, "WebviewCleanUpPerPresentationAsync");
                        }
                    }
                }
            });
        }
    }
}
