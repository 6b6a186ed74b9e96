/*
 * Records each printer and configuration callback as one text line in a list guarded by a lock.
 * waitFor polls ten times a second until the expected count is reached or the time runs out, then
 * asserts that the count is exact and returns a copy of the lines.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace com.dorbeza.meposconnect.tests
{
    /// <summary>
    /// Keeps each printer and configuration event as a line, such as "started WIFI" or "progress 2".
    /// </summary>
    public class RecordingCallback : MePOSPrinterCallback, MePOSConfigurationCallback
    {
        private readonly List<string> events = new List<string>();

        private void add(string line)
        {
            lock (events)
            {
                events.Add(line);
            }
        }

        /// <summary>
        /// waitFor(3, 2) polls at most 20 times; the equality check also fails when more events
        /// than expected have arrived.
        /// </summary>
        public string[] waitFor(int count, int seconds)
        {
            for (int i = 0; i < seconds * 10 && events.Count < count; i++)
            {
                Thread.Sleep(100);
            }
            lock (events)
            {
                Assert.Equal(count, events.Count);
                return events.ToArray();
            }
        }

        public void onPrinterStarted(MePOSConnectionType type, string ipAddress)
        {
            // The IP address is not recorded, so tests can compare only the connection type.
            add("started " + type);
        }

        public void onPrinterCompleted(MePOSConnectionType type, string ipAddress)
        {
            add("completed " + type);
        }

        public void onPrinterError(MePOSException exception)
        {
            add("error " + exception.Message);
        }

        public void onConfigurationProgress(int step, string message)
        {
            add("progress " + step);
        }

        public void onConfigurationCompleted()
        {
            add("configured");
        }
    }
}
