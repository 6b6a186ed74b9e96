/*
 * Event data for LogEvent that carries one formatted log line, already stamped and ending in CR
 * LF, read through Log.
 */
using System;

namespace com.dorbeza.meposconnect
{
    public class MePOSLoggerEvent : EventArgs
    {
        private readonly string log;

        public MePOSLoggerEvent(string log)
        {
            this.log = log;
        }

        public string Log
        {
            get { return log; }
        }
    }
}
