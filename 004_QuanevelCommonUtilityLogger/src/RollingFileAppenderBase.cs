/*
 * A log4net rolling file appender that raises LoggingMessageEvent with each event before writing
 * it to file as usual, so subscribers see entries as they are logged.
 */
using log4net.Core;
using System;
using System.Linq;

namespace Quanevel.Common.Utility.Logger
{
    public class RollingFileAppenderBase : log4net.Appender.RollingFileAppender
    {
        public RollingFileAppenderBase()
        {

        }

        public event Action<LoggingEvent> LoggingMessageEvent;

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (LoggingMessageEvent != null)
            {
                LoggingMessageEvent(loggingEvent);
            }
            base.Append(loggingEvent);
        }
    }
}
