using System;
using System.Threading;
using System.Windows.Threading;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;

namespace Calvodor2.PowerPoint.Helpers
{
    /// <summary>
    /// Helper class for managing Single-Threaded Apartment (STA) thread operations
    /// Creates a dedicated STA thread with a dispatcher for UI operations and COM interop
    /// </summary>
    public class STAHelper
    {
        private Thread _staThread;
        private Dispatcher _staDispatcher;
        private bool _isInitialized = false;
        private bool _disposed = false;
        private object _lock = new object();

        /// <summary>
        /// Sets up the STA thread with dispatcher
        /// </summary>
        /// <param name="name">Name of the STA thread</param>
        public void Setup(string name = "OverlaySTA")
        {
            LogService.LogDebug("STAHelper Setup");
            lock (_lock) {
                // Setup runs at most once: repeated calls, or calls after Dispose, return without
                // waiting for the dispatcher.
                if (_isInitialized || _disposed)
                    return;

                _isInitialized = true;

                // The thread body publishes its own dispatcher and then, unless Dispose has already
                // run, blocks in Dispatcher.Run until InvokeShutdown is called; if it throws, the dispatcher is shut down so the
                // thread can end.
                _staThread = new Thread(() =>
                {
                    try
                    {
                        // The synchronization context is set before the dispatcher is published,
                        // so code posted to this thread can await and resume on it.
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
                        _staDispatcher = Dispatcher.CurrentDispatcher;
                        if (!_disposed)
                        {
                            Dispatcher.Run();
                        }
                    }
                    catch (Exception e1)
                    {
                        LogService.LogError(e1.Message, e1, nameof(Setup));
                        try { Dispatcher.InvokeShutdown(); } catch (Exception e2) { LogService.LogDebug(e2.ToString()); }
                    }
                })
                { IsBackground = true, Name = name };

                // The apartment state must be set before Start; after the thread has started, the
                // call throws.
                _staThread.SetApartmentState(ApartmentState.STA);
                _staThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                _staThread.Start();
            }

            // Wait for dispatcher to be ready with timeout
            // Instead of relying on events, poll for readiness
            int timeoutMs = 5000; // 5 second timeout
            int waited = 0;
            int pollIntervalMs = 10; // Check every 10ms

            // The wait runs outside the lock, so Dispose can take the lock during setup and end
            // the wait early through _disposed.
            while (_staDispatcher == null && waited < timeoutMs && !_disposed)
            {
                Thread.Sleep(pollIntervalMs);
                waited += pollIntervalMs;
            }

            // When Dispose ran during setup, the dispatcher can still be null here, so an early
            // disposal also ends in this exception.
            if (_staDispatcher == null)
            {
                LogService.LogError($"STA thread failed to initialize within {timeoutMs}ms");
                // Resetting the flag lets a later Setup call try again, though the thread started
                // above is not stopped.
                _isInitialized = false;
                throw new InvalidOperationException($"STA thread initialization timeout after {timeoutMs}ms");
            }
        }

        /// <summary>
        /// Gets the dispatcher for the STA thread
        /// </summary>
        public Dispatcher Dispatcher
        {
            get
            {
                // After disposal callers get null rather than an exception, so every caller must
                // check for null.
                if(_disposed)
                {
                    LogService.LogError("Attempted to access disposed STAHelper.Dispatcher");    
                    return null;
                }
                return _staDispatcher;
            }
        }
        
        /// <summary>
        /// Disposes of the STA thread and dispatcher with proper shutdown
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                    return;

                _disposed = true;

                try
                {
                    if (_staDispatcher != null)
                    {
                        // Shutting down the dispatcher makes Dispatcher.Run return, which lets the
                        // thread end so the Join below can succeed.
                        _staDispatcher.InvokeShutdown();
                        _staDispatcher = null;
                    }

                    if (_staThread != null)
                    {
                        if (_staThread.IsAlive)
                        {
                            // Wait for thread to end gracefully (max 2 seconds)
                            bool joined = _staThread.Join(2000);
                            if (!joined)
                            {
                                LogService.LogError("STA thread did not shutdown gracefully within timeout");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogService.LogError("Error during STAHelper disposal", e);
                }
                finally
                {
                    _staThread = null;
                    _isInitialized = false;
                }
            }
        }
    }
}
