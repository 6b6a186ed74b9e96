using com.dorbeza.meposconnect.message;
using com.dorbeza.meposconnect.messages;
using com.dorbeza.meposconnect.stubs;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace com.dorbeza.meposconnect.tests
{
    /// <summary>
    /// The older connection manager polls for the hub for the rest of the process once made, so
    /// these tests run after all others (OlderManagerLast), and it is pointed at 127.0.0.1 at once.
    /// </summary>
    [TestCaseOrderer("com.dorbeza.meposconnect.tests.OlderManagerLast", "MePOSConnect.Tests")]
    public class OlderManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the key is ensured before every test;
        /// CreateSubKey opens the key when it already exists.
        /// </summary>
        public OlderManagerTests()
        {
            // Windows always has the key that the manager's USB lookup opens; Mono's registry has it
            // once it is written.
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum").Close();
        }

        /// <summary>
        /// Polls at most 100 times, 100 ms apart (about ten seconds), and stops early once the
        /// status matches; the assert then fails with the last status seen if it never matched.
        /// </summary>
        private static MePOSConnectionManager connect(MePOSLogger logger, int state)
        {
            MePOSConnectionManager manager = new MePOSConnectionManager(logger);
            manager.setConnectionIPAddress("127.0.0.1");
            for (int i = 0; i < 100 && manager.getConnectionStatus() != state; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(state, manager.getConnectionStatus());
            return manager;
        }

        [Fact]
        public void withoutAHubNothingIsConfigured()
        {
            Assert.False(connect(new MePOSLogger(), 0).MePOSConnectWiFi("Shop", "DHCP", null, "WPA2", "pw"));
        }

        [Fact]
        public void theHubIsFoundOnWiFiAndWrittenTo()
        {
            HubStandIn hub = new HubStandIn();
            hub.start(8080);
            MePOSLogger logger = new MePOSLogger();
            List<string> log = new List<string>();
            logger.LogEvent += (sender, e) => log.Add(e.Log);
            try
            {
                MePOSConnectionManager manager = connect(logger, 2);
                byte[] frame = new MessageBuilder(new SwitchDataMessage(Encoding.ASCII.GetBytes("to DE9")))
                    .withDestinyChannel(MessageBuilder.CHANNEL_SPI_UART_A_DE9).withDestinyNode(1).build();

                manager.write(frame, 1000);

                HubFixture.waitFor(hub, 0, "serial: to DE9");
                Assert.Contains(log, line => line.Contains("Connection Manager - WiFi is connected"));
            }
            finally
            {
                hub.stop();
            }
        }

        [Fact]
        public void theHubIsFoundOnUsbAndItsNetworkConfigured()
        {
            HubStandIn hub = new HubStandIn();
            hub.start(18085);
            UsbBridge usb = new UsbBridge(Path.Combine(Path.GetTempPath(), "mepos-test-usb-older"), 18085);
            try
            {
                // Status 1 is waited for here, reached through the bridge, where the WiFi test
                // waits for 2.
                MePOSConnectionManager manager = connect(new MePOSLogger(), 1);
                manager.SetUSBPort();

                Assert.True(manager.MePOSConnectWiFi("Shop", "10.0.0.9", "255.255.255.0", "WPA2", "pw"));
                HubFixture.waitFor(hub, 0, "module: normal mode");
                // "WPA2" is expected back lower-cased, and the third net_ip field is not one of
                // the arguments passed.
                Assert.Equal("Shop,wpa2,pw", hub.getSetting("wifi_conf"));
                Assert.Equal("10.0.0.9,255.255.255.0,192.168.11.1", hub.getSetting("net_ip"));
                // The second wait starts after the events seen so far, so the "normal mode" logged
                // by the first configuration cannot satisfy it.
                int from = hub.getEvents().Length;
                Assert.True(manager.MePOSSetAccessPoint("Hub", "wpa2", "pw"));
                HubFixture.waitFor(hub, from, "module: normal mode");
                Assert.Equal("3", hub.getSetting("netmode"));
            }
            finally
            {
                usb.stop();
                hub.stop();
            }
        }
    }
}
