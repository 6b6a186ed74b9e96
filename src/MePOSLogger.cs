/*
 * Formats log text with a local time stamp and raises LogEvent with it; error takes the same path
 * as log.
 */
using System;
using System.Runtime.CompilerServices;
using System.Timers;

namespace com.dorbeza.meposconnect
{
    public class MePOSLogger
    {
        public delegate void LogEventHandler(object sender, MePOSLoggerEvent args);

        private string absolutePath;

        public MePOSLogger()
        { }

        public event LogEventHandler LogEvent;
        /// <summary>
        /// The event runs synchronously on the caller's thread, which for the connection manager
        /// includes timer and read threads; with no subscriber the line is dropped.
        /// </summary>
        protected virtual void OnNewListEntry(String entry)
        {
            // If there are any listeners to listen, send this event to all listeners.
            if (LogEvent != null)
            {
                LogEvent(this, new MePOSLoggerEvent(entry));
            }
        }

        public void log(String log)
        {

            String timeFormat = "HH:mm:ss.fff";

            // For example "connected" logged at 14:03:07.042 becomes "14:03:07.042 : connected"
            // followed by CR LF.
            log = DateTime.Now.ToString(timeFormat) + " : " + log + "\r\n";

            OnNewListEntry(log);
        }

        public void error(String log)
        {
            this.log(log);
        }

        private void logToBroadcast(String log)
        {

        }

        private void logToFile(String log)
        {
            write("log_file.txt", log);
        }

        private void write(string fileName, string data)
        {
        }
    }
}
