/*
 * Rolling file appender that lets log4net run its roll-over check before an append at most once
 * every 30 seconds.
 */
using System;
using log4net.Appender;

namespace Calvodor2.Logging.Appenders
{
    public class RollingOver5MinutesFileAppender : RollingFileAppender
    {
        DateTime _lastWriteTime = DateTime.MinValue;

        public RollingOver5MinutesFileAppender()
        {
            _lastWriteTime = DateTime.Now;
        }

        protected override void AdjustFileBeforeAppend()
        {
            // Appends within 30 seconds of the last check skip the roll-over step and go straight
            // to the current file.
            if (DateTime.Now > _lastWriteTime.AddSeconds(30))
            {
                _lastWriteTime = DateTime.Now;
                base.AdjustFileBeforeAppend();
            }
        }
    }
}
