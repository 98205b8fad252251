/*
 * Writes Sentry's own diagnostic messages to one file through a single open StreamWriter, filters
 * them by a minimum level, and serializes writers with a lock on that writer.
 */
using System;
using System.Globalization;
using System.IO;
using Sentry;
using Sentry.Extensibility;

namespace Calvodor2.Logging.Utility
{
    public class FileAppenderDiagnosticLogger : IDiagnosticLogger, IDisposable
    {
        private readonly StreamWriter _writer;
        private readonly SentryLevel _minimalLevel;

        public FileAppenderDiagnosticLogger(string filePath, SentryLevel minimalLevel)
        {
            // This StreamWriter constructor overwrites an existing file rather than appending to
            // it.
            _writer = new StreamWriter(filePath);
            _minimalLevel = minimalLevel;
        }

        /// <summary>
        /// Compares by enum order, so a Debug minimum lets every level through.
        /// </summary>
        public bool IsEnabled(SentryLevel level)
            => level >= _minimalLevel;

        public void Log(SentryLevel logLevel, string message, Exception exception = null, params object[] args)
        {
            lock (_writer) // Sentry writes logs from multiple threads
            {
                _writer.Write(
                    "{0} - {1}: ",
                    DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH\\:mm\\:ss.ffffZ", DateTimeFormatInfo.InvariantInfo),
                    logLevel);
                _writer.Write("");
                // The message is treated as a composite format string, so a literal brace in it
                // must be doubled even when no args are given.
                _writer.Write(message, args);

                if (exception != null)
                {
                    _writer.Write("Exception: ");
                    _writer.Write(exception);
                }
                
                _writer.WriteLine();
                _writer.Flush(); // Write to disk ASAP
            }
           
        }

        public void Dispose()
        {
            // Taking the same lock keeps disposal from closing the writer in the middle of an
            // entry.
            lock (_writer)
            {
                _writer.Dispose();
            }
               
        }
    }
}
