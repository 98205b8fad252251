/*
 * Static log4net front end with a shared rate limiter. The static constructor sets the DirPath and
 * UsageDirPath global properties, loads the XML configuration and deletes week-old files, so the
 * first call into the class, even the empty Init, prepares logging. Each public Log method first
 * asks CheckSlidingWindowRateLimit for a slot, then stores MainLogger or UsageLogger in the
 * thread-static field, and WriteLog dispatches on the level to that logger. The limiter's queue
 * and counters are shared by all threads under one lock. Sentry scope calls run only while
 * _isSentryEnabled is true.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calvodor2.Logging.Appenders;
using Calvodor2.Logging.Model;
using Calvodor2.Logging.Utility;
using log4net;
using log4net.Appender;
using log4net.Repository;
using Sentry;
using Sentry.Extensibility;


namespace Calvodor2.Logging
{
    public static class LogService
    {
        /// <summary>
        /// Each thread's own logger: each public method reassigns it before writing, so concurrent
        /// callers can't swap Main and Usage loggers under each other.
        /// </summary>
        [ThreadStatic]
        private static ILog logger = LogManager.GetLogger("MainLogger");
        
        // Sentry is disabled, so its background thread is never started
        private static readonly bool _isSentryEnabled = false; // Set to true only if you need Sentry
        
        /// <summary>
        /// UTC timestamps of entries admitted within the last second, oldest first; its count is
        /// the number of slots in use and never exceeds _maxLogsPerSecond.
        /// </summary>
        private static readonly Queue<DateTime> _recentLogs = new Queue<DateTime>();
        /// <summary>
        /// Guards the queue and both drop counters, which every logging thread touches.
        /// </summary>
        private static readonly object _logQueueLock = new object();
        /// <summary>
        /// Entries dropped since the last drop report; the first drop in a new second reports it
        /// and restarts it at 1.
        /// </summary>
        private static int _droppedLogsThisSecond = 0;
        /// <summary>
        /// The whole UTC second in which the last drop report happened; MinValue makes the very
        /// first drop count as a new second.
        /// </summary>
        private static DateTime _lastWarningSecond = DateTime.MinValue;
        private static readonly bool _isRateLimitingEnabled = true; // Production safety
        /// <summary>
        /// With 100, the 101st entry inside any one-second span is dropped, whatever its level.
        /// </summary>
        private static readonly int _maxLogsPerSecond = 100;
        
        /// <summary>
        /// Runs once before the first use of any member. The folder properties are set before
        /// XmlConfigurator.Configure reads the application's configuration, because log4net
        /// resolves appender file paths while configuring. If CleanUpOldFiles throws here, the
        /// exception surfaces as a TypeInitializationException and every later call into LogService
        /// fails the same way.
        /// </summary>
        static LogService()
        {
            if (_isSentryEnabled)
            {
                // Any exception while setting options is swallowed inside the callback, keeping
                // whatever options were set before it.
                SentrySdk.Init(o =>
                {
                    try
                    {
                        o.Dsn = "<SENTRY_DSN>";
                        o.Debug = true;
                        // Sentry's own diagnostics go to SentryLog.txt in the log folder through
                        // FileAppenderDiagnosticLogger, which opens that file as soon as it is
                        // constructed.
                        o.DiagnosticLogger =  new FileAppenderDiagnosticLogger(Path.Combine(Utils.GetLogFolder(), "SentryLog.txt"),SentryLevel.Debug);
                        o.TracesSampleRate = 1.0;
                        o.Environment = "production";
                        // This second assignment wins, so traces are sampled at 0.3, not 1.0.
                        o.TracesSampleRate = 0.3; 
                        o.Release = Utils.MyVersion();
                        o.IsGlobalModeEnabled = true;
                    }
                    catch (Exception)
                    {
                    }
                });
            }

            // Entries go to the shared default subfolders until ReConfigureLogsFolderWithUserEmail
            // moves them.
            GlobalContext.Properties["DirPath"] = Path.Combine(Utils.GetLogFolder(), "default");
            GlobalContext.Properties["UsageDirPath"] = Path.Combine(Utils.GetUsageLogFolder(), "default");

            log4net.Config.XmlConfigurator.Configure();
            CleanUpOldFiles();
        }

        /// <summary>
        /// Like the other Update methods, does nothing unless _isSentryEnabled is set; otherwise it
        /// replaces the scope user with one carrying only the email.
        /// </summary>
        public static void UpdateEmail(string email)
        {
            if (_isSentryEnabled)
            {
                SentrySdk.ConfigureScope(scope => { scope.User = new SentryUser() { Email = email }; });
            }
        }

        public static void UpdateFileName(string fileName)
        {
            if (_isSentryEnabled)
            {
                // Writes the same details context that LogError sets, so whichever runs last
                // decides its content.
                SentrySdk.ConfigureScope(scope => { scope.Contexts["details"] = new { FileName = fileName }; });
            }
        }

        public static void UpdateVersion(string version, string cpVersion)
        {
            if (_isSentryEnabled)
            {
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.SetTag("pptVersion", version);
                    scope.SetTag("cpVersion", cpVersion);
                });
            }
        }
        
        /// <summary>
        /// Has no body; calling it still runs the static constructor, so configuration and cleanup
        /// happen at a chosen moment instead of on the first log call.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// Points both folder properties at subfolders named by the email, reloads the
        /// configuration so the appenders open their files there, then deletes week-old files in
        /// the new folder. The email is used as a path segment unchanged.
        /// </summary>
        public static void ReConfigureLogsFolderWithUserEmail(string userEmail)
        {
            GlobalContext.Properties["DirPath"] = Path.Combine(Utils.GetLogFolder(), userEmail);
            GlobalContext.Properties["UsageDirPath"] = Path.Combine(Utils.GetUsageLogFolder(), userEmail);

            log4net.Config.XmlConfigurator.Configure();
            CleanUpOldFiles();
        }
        
        /// <summary>
        /// Only stores the value in the global context; unlike the folder methods it does not
        /// reload the configuration.
        /// </summary>
        public static void ConfigureFileNameToConversionPattern(string fileName)
        {
            GlobalContext.Properties["fileName"] = fileName;
        }

        /// <summary>
        /// Restores the default folders and reloads the configuration, but unlike the other two
        /// paths it does not call CleanUpOldFiles.
        /// </summary>
        public static void ReSetConfiguredLogsFolder()
        {
            GlobalContext.Properties["DirPath"] = Path.Combine(Utils.GetLogFolder(), "default");
            GlobalContext.Properties["UsageDirPath"] = Path.Combine(Utils.GetUsageLogFolder(), "default");

            log4net.Config.XmlConfigurator.Configure();
        }

        /// <summary>
        /// The level is not consulted: all levels draw on one shared budget, so a burst of debug
        /// entries can crowd out errors.
        /// </summary>
        private static bool ShouldAllowLog(LogLevelL4N level)
        {
            if (!_isRateLimitingEnabled) return true;
            
            return CheckSlidingWindowRateLimit();
        }

        /// <summary>
        /// Sliding window over admitted entries: entries older than one second are discarded, then
        /// the new entry is admitted if fewer than _maxLogsPerSecond remain. Drops are counted per
        /// whole second: with drops at 0.2 s, 0.5 s and 0.9 s the counter reaches 3, and the first
        /// drop at 5.1 s writes one warning saying 3 were dropped and restarts the count at 1, so
        /// the reported number can cover more than the last second.
        /// </summary>
        private static bool CheckSlidingWindowRateLimit()
        {
            var now = DateTime.UtcNow;
            var cutoff = now.AddSeconds(-1);
            
            lock (_logQueueLock)
            {
                // Remove old entries
                while (_recentLogs.Count > 0 && _recentLogs.Peek() < cutoff)
                {
                    // An entry stamped exactly at the cutoff stays, so the window includes its
                    // one-second boundary.
                    _recentLogs.Dequeue();
                }
                
                if (_recentLogs.Count >= _maxLogsPerSecond)
                {
                    // Emit warning once per second
                    var currentSecond = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                    if (currentSecond != _lastWarningSecond)
                    {
                        if (_droppedLogsThisSecond > 0)
                        {
                            // Written under the lock through WriteLogDirect, which skips the
                            // limiter, so the warning neither re-enters this method nor takes a
                            // slot.
                            WriteLogDirect(LogLevelL4N.WARN, 
                                $"Rate limiting: {_droppedLogsThisSecond} logs dropped in last second (limit: {_maxLogsPerSecond}/sec)");
                        }
                        _lastWarningSecond = currentSecond;
                        // Starts at 1 because the current call is itself being dropped.
                        _droppedLogsThisSecond = 1;
                    }
                    else
                    {
                        _droppedLogsThisSecond++;
                    }
                    return false;
                }
                
                // Only admitted entries are queued, so dropped ones never lengthen the window.
                _recentLogs.Enqueue(now);
                return true;
            }
        }

        // Direct logging method that bypasses rate limiting (for warnings)
        private static void WriteLogDirect(LogLevelL4N logLevel, string log)
        {
            try
            {
                // Replaces the calling thread's logger, which does no harm because every public
                // method picks its logger after the rate check. Any level other than WARN is
                // silently ignored.
                logger = LogManager.GetLogger("MainLogger");
                if (logLevel.Equals(LogLevelL4N.WARN))
                {
                    logger.Warn(log);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes through whatever logger the calling public method stored for this thread. The
        /// exception reaches log4net only for ERROR; FATAL and the other levels log the text alone,
        /// and any failure inside log4net is swallowed.
        /// </summary>
        private static void WriteLog(LogLevelL4N logLevel, string log,Exception exception=null)
        {
            try
            {
                if (logLevel.Equals(LogLevelL4N.DEBUG))
                {
                    logger.Debug(log);
                }
                else if (logLevel.Equals(LogLevelL4N.ERROR))
                {
                    if (exception != null)
                    {
                        logger.Error(log, exception);
                    }
                    else
                    {
                        logger.Error(log);
                    }
                }
                else if (logLevel.Equals(LogLevelL4N.FATAL))
                {
                    logger.Fatal(log);
                }
                else if (logLevel.Equals(LogLevelL4N.INFO))
                {
                    logger.Info(log);
                }
                else if (logLevel.Equals(LogLevelL4N.WARN))
                {
                    logger.Warn(log);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// appInsights also sends the entry to the usage log; noUsageLogging or logInteraction
        /// false keep it out of there; console also writes it to the console.
        /// </summary>
        public static void LogInfo(string log,bool isUsageLog=false, bool console = false, bool noUsageLogging = false, bool logInteraction = true, bool appInsights = false)
        {
            // A dropped entry is also kept off the console.
            if (!ShouldAllowLog(LogLevelL4N.INFO)) { return; }
            
            if (console)
            {
                Console.WriteLine(log);
            }
            // Example: appInsights true with the other defaults goes to UsageLogger; isUsageLog
            // true combined with noUsageLogging true, or with logInteraction false, goes to
            // MainLogger.
            if ((isUsageLog || appInsights) && logInteraction && !noUsageLogging)
            {
                logger = LogManager.GetLogger("UsageLogger");
            }
            else
            {
                logger = LogManager.GetLogger("MainLogger");
            }
            WriteLog( LogLevelL4N.INFO, log,null);
        }

        public static void LogDebug(string log)
        {
            if (!ShouldAllowLog(LogLevelL4N.DEBUG)) { return; }
            
            var trimmedLog = log;
            const int MaxLengthForDebugIds = 550; // Limit excessive hostWindow properties
            // A null message passes through because the lifted comparison is false; a
            // 600-character message becomes its first 550 characters plus the marker.
            if (trimmedLog?.Length > MaxLengthForDebugIds)
            {
                trimmedLog = trimmedLog.Substring(0, MaxLengthForDebugIds) + "... [TRIMMED]";
            }
            
            logger = LogManager.GetLogger("MainLogger");
            WriteLog(LogLevelL4N.DEBUG, trimmedLog, null);
        }

        public static void LogWarning(string log)
        {
            if (!ShouldAllowLog(LogLevelL4N.WARN)) { return; }
            
            logger = LogManager.GetLogger("MainLogger");
            WriteLog( LogLevelL4N.WARN, log,null);
        }

        public static void LogError(string log, Exception ex,SentryInfo info)
        {
            if (!ShouldAllowLog(LogLevelL4N.ERROR)) { return; }
            
            logger = LogManager.GetLogger("MainLogger");

            // The info argument is read only inside this block, so it may be null while Sentry is
            // off.
            if (_isSentryEnabled) {
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.TransactionName = info.TransactionName;

                    scope.SetTags(info.Tags);

                    scope.Contexts["details"] = new { Details = info.Details };
                });
            }
            WriteLog(LogLevelL4N.ERROR, log, ex);
        }

        /// <summary>
        /// Convenience overload that tags the error with Unknown mode and module; the rate check
        /// happens once, in the overload it calls.
        /// </summary>
        public static void LogError(string log, Exception ex = null, string transactionName = null)
        {
            LogError(log, ex, transactionName, PptMode.Unknown, CpModule.Unknown);
        }

        public static void LogError(string log, Exception ex, string transactionName, PptMode mode, CpModule cpModule, object details=null)
        {
            if (!ShouldAllowLog(LogLevelL4N.ERROR)) { return; }
            
            // Built even when Sentry is off; the timestamp tag uses the sortable pattern, in UTC
            // but without a zone marker.
            var sentrySdkInfo = new SentryInfo()
                .WithTransactionName(transactionName)
                .WithTags(("module", cpModule.ToString()), ("pptMode", mode.ToString()), ("timeStamp",DateTime.UtcNow.ToString("s")))
                .WithDetails(details);

            logger = LogManager.GetLogger("MainLogger");
            if (_isSentryEnabled)
                {
                    SentrySdk.ConfigureScope(scope =>
                    {
                        scope.TransactionName = sentrySdkInfo.TransactionName;

                        scope.SetTags(sentrySdkInfo.Tags);

                        scope.Contexts["details"] = new { Details = sentrySdkInfo.Details };
                    });
                }
                WriteLog(LogLevelL4N.ERROR, log, ex);  
        }

        private static void CleanUpOldFiles()
        {
            string appenderName = string.Empty;
            string loggerFileName = string.Empty;
            // Only the first repository is used; if there is none, NotSupportedException
            // propagates to the caller.
            ILoggerRepository repo = LogManager.GetAllRepositories().FirstOrDefault();
            if (repo == null)
            {
                throw new NotSupportedException("Log4Net has not been configured yet.");
            }
            IAppender[] appenders =  repo.GetAppenders();
            // The type must equal RollingFileAppender exactly, so subclasses such as
            // RollingOver5MinutesFileAppender are passed over; only the first match's folder is
            // cleaned, whether that is the main or the usage folder.
            var filteredAppenders = appenders.Where(x => x.GetType() == typeof(RollingFileAppender ));
            var appender = filteredAppenders.FirstOrDefault();
            if (appender != null)
            {
                var file = ((RollingFileAppender)appender).File;
                string filePath = Path.GetDirectoryName(file);
                var date = DateTime.Now;
                // The cutoff is seven days before now in local time, matching the local
                // CreationTime compared in CleanUp.
                date = date.Subtract(TimeSpan.FromDays(7));
                    
                CleanUp(filePath, date);
            }
        }

        /// <summary>
        /// Deletes every file directly in the folder, not in subfolders, whose creation time is at
        /// or before the cutoff; a file that cannot be deleted, such as one still open, is skipped
        /// silently.
        /// </summary>
        private static void CleanUp(string logDirectory, DateTime date)
        {
            // An appender file path with no directory part yields an empty directory name and ends
            // up here.
            if (string.IsNullOrEmpty(logDirectory))
            {
                throw new ArgumentException("logDirectory is missing");
            }

            DirectoryInfo logDirectoryInfo = new DirectoryInfo(logDirectory);
            if (!logDirectoryInfo.Exists)
            {
                return;
            }
            FileInfo[] files = logDirectoryInfo.GetFiles("*.*");
            if (files.Length == 0)
            {
                return;
            }

            foreach (FileInfo file in files)
            {
                if (file.CreationTime <= date)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
