using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.stubs;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace com.dorbeza.meposconnect.tests
{
    /// <summary>
    /// The hub's stand-ins for the job tests: a ready hub on Wi-Fi and USB, a plain network printer,
    /// and a hub whose printer is not ready.
    /// </summary>
    public class HubFixture : IDisposable
    {
        public const int PORT = 18081;
        public const int GENERIC_PORT = 18082;
        public const int NOT_READY_PORT = 18083;

        public readonly HubStandIn hub = new HubStandIn();
        public readonly HubStandIn generic = new HubStandIn { generic = true };
        public readonly HubStandIn notReady = new HubStandIn { notReady = true };
        private readonly UsbBridge usb;

        public HubFixture()
        {
            hub.start(PORT);
            generic.start(GENERIC_PORT);
            notReady.start(NOT_READY_PORT);
            usb = new UsbBridge(Path.Combine(Path.GetTempPath(), "mepos-test-usb"), PORT);
        }

        public static async Task<AbstractConnectionManager> connect(MePOSConnectionType type, int port)
        {
            AbstractConnectionManager connection = await MePOSConnectionFactory.getInstance(type);
            connection.setConnectionIPAddress("127.0.0.1");
            connection.setConnectionPort(port);
            return connection;
        }

        /// <summary>
        /// The stand-in's events from index from on, up to the first that contains text.
        /// </summary>
        public static string[] waitFor(HubStandIn hub, int from, string text)
        {
            for (int i = 0; i < 100; i++)
            {
                string[] events = hub.getEvents().Skip(from).ToArray();
                int found = Array.FindIndex(events, e => e.Contains(text));
                if (found >= 0)
                {
                    return events.Take(found + 1).ToArray();
                }
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("the stand-in never showed " + text);
        }

        public void Dispose()
        {
            usb.stop();
            hub.stop();
            generic.stop();
            notReady.stop();
        }
    }
}
