using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.stubs;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace com.dorbeza.meposconnect.tests
{
    /// <summary>
    /// Each job of the library, called as a caller calls it, against the hub's stand-in.
    /// </summary>
    public class HubJobTests : IClassFixture<HubFixture>
    {
        private const int CLOSED_PORT = 18089;

        private readonly HubFixture hubs;

        public HubJobTests(HubFixture hubs)
        {
            this.hubs = hubs;
        }

        private static MePOSReceipt textReceipt(string text)
        {
            MePOSReceipt receipt = new MePOSReceipt();
            receipt.addLine(new MePOSReceiptTextLine(text, 0, 0, 0));
            return receipt;
        }

        private static string[] printerLines(string[] events)
        {
            return events.Where(e => e.StartsWith("printer: ") && e != "printer: [end of job]").ToArray();
        }

        // A plain printer shows what it got once the sender pauses, so anything sent after the
        // awaited line shows up within this wait.
        private static string[] afterPause(HubStandIn hub, int from, string text)
        {
            // waitFor polls 100 times, 100 ms apart, and throws if the line never comes.
            HubFixture.waitFor(hub, from, text);
            Thread.Sleep(1000);
            // Unlike waitFor, which stops at the match, this returns every event since from, so an
            // extra line after the awaited one fails an exact comparison.
            return hub.getEvents().Skip(from).ToArray();
        }

        [Fact]
        public async Task aWiFiConnectionOpensOnFirstUse()
        {
            AbstractConnectionManager hub = await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.PORT);
            AbstractConnectionManager none = await HubFixture.connect(MePOSConnectionType.WIFI, CLOSED_PORT);

            // Neither the factory nor HubFixture.connect opens the connection; it opens on the
            // first job.
            Assert.Equal(Constants.Status.STATUS_NOT_INITIALISED, hub.getConnectionStatus());
            await new MePOSPrinterController(hub).printConfigPage();
            Assert.Equal(Constants.Status.STATUS_CONNECTED_WIFI, hub.getConnectionStatus());
            // A job against a closed port does not throw; the failure shows only in the status.
            await new MePOSPrinterController(none).printConfigPage();
            Assert.Equal(Constants.Status.STATUS_NOT_CONNECTED, none.getConnectionStatus());
        }

        [Fact]
        public async Task theUsbConnectionIsFoundByItsVidAndPid()
        {
            // No address is set: the factory finds the port through the registry entry that the
            // fixture's UsbBridge writes under the hub's VID and PID.
            AbstractConnectionManager usb = await MePOSConnectionFactory.getInstance(MePOSConnectionType.USB);

            Assert.Equal(Constants.Status.STATUS_CONNECTED_USB, usb.getConnectionStatus());
            Assert.Equal(MePOSConnectionType.USB, usb.getType());
            // The factory hands back the same USB instance each time, so every test that asks for
            // USB shares this object.
            Assert.Same(usb, await MePOSConnectionFactory.getInstance(MePOSConnectionType.USB));
        }

        [Theory]
        [InlineData(MePOSConnectionType.WIFI)]
        [InlineData(MePOSConnectionType.USB)]
        [InlineData(MePOSConnectionType.GENERIC_WIFI)]
        public async Task aReceiptPrintsEachKindOfLine(MePOSConnectionType type)
        {
            HubStandIn hub = type == MePOSConnectionType.GENERIC_WIFI ? hubs.generic : hubs.hub;
            AbstractConnectionManager connection = await HubFixture.connect(type,
                type == MePOSConnectionType.GENERIC_WIFI ? HubFixture.GENERIC_PORT : HubFixture.PORT);
            MePOSReceipt receipt = new MePOSReceipt();
            receipt.addLine(new MePOSReceiptImageLine(new Bitmap(255, 12)));
            receipt.addLine(new MePOSReceiptTextLine("Hello", 1, 0, 1));
            // Tea, 35 spaces and 1.20 make 3 + 35 + 4 = 42 columns, the width of the 42 dashes
            // from the single-character line.
            receipt.addLine(new MePOSReceiptPriceLine("Tea", 0, "1.20", 1));
            receipt.addLine(new MePOSReceiptSingleCharLine('-'));
            // Types 0, 1 and 2 are expected as UPC-A, CODE39 and PDF417.
            receipt.addLine(new MePOSReceiptBarcodeLine(0, "012345678905"));
            receipt.addLine(new MePOSReceiptBarcodeLine(1, "ABC"));
            receipt.addLine(new MePOSReceiptBarcodeLine(2, "PDF"));
            receipt.addLine(new MePOSReceiptFeedLine(2));
            receipt.setCutType(1);
            RecordingCallback callback = new RecordingCallback();
            int from = hub.getEvents().Length;

            Assert.Equal(0, await new MePOSPrinterController(connection).print(receipt, callback));

            // Each event names the connection type, so each of the three runs checks that its own
            // transport is reported.
            Assert.Equal(new[] { "started " + type, "completed " + type }, callback.waitFor(2, 1));
            // Besides the receipt's lines, the expected output holds feeds the receipt never asked
            // for: 0 lines at the start, 12 before the cut and 4 after it. The list is read after
            // a pause past the last feed, so any further line fails the test.
            Assert.Equal(new[] {
                "printer: [feed 0 lines]", "printer: [image band 255 dots wide]", "printer: Hello",
                "printer: Tea" + new string(' ', 35) + "1.20", "printer: " + new string('-', 42),
                "printer: [barcode UPC-A 012345678905]", "printer: [barcode CODE39 ABC]", "printer: [barcode PDF417 PDF]",
                "printer: [feed 2 lines]", "printer: [feed 12 lines]", "printer: [partial cut]", "printer: [feed 4 lines]"
            }, printerLines(afterPause(hub, from, "[feed 4 lines]")));
        }

        [Fact]
        public async Task queuedReceiptsPrintInOrder()
        {
            // addToQueue gives 0 for each receipt, and the printing is then followed only through
            // the callbacks.
            PrinterQueue queue = new PrinterQueue(new MePOSPrinterController(
                await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.PORT)));
            RecordingCallback callback = new RecordingCallback();
            int from = hubs.hub.getEvents().Length;

            Assert.Equal(0, queue.addToQueue(textReceipt("first"), callback));
            Assert.Equal(0, queue.addToQueue(textReceipt("second"), callback));

            // One callback serves both receipts, so the order of the four events shows the first
            // receipt completing before the second starts.
            Assert.Equal(new[] { "started WIFI", "completed WIFI", "started WIFI", "completed WIFI" }, callback.waitFor(4, 10));
            // Lines with a bracket are feeds and cuts; dropping them leaves the two texts in
            // printed order.
            Assert.Equal(new[] { "printer: first", "printer: second" },
                printerLines(HubFixture.waitFor(hubs.hub, from, "printer: second")).Where(l => !l.Contains("[")));
        }

        [Fact]
        public async Task aQueuedReceiptThatFailsToPrintGetsTheErrorAndTheNextOnePrints()
        {
            PrinterQueue queue = new PrinterQueue(new MePOSPrinterController(
                await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.PORT)));
            RecordingCallback failing = new RecordingCallback();
            RecordingCallback next = new RecordingCallback();
            int from = hubs.hub.getEvents().Length;

            // A line longer than a packet makes the print throw.
            queue.addToQueue(textReceipt(new string('x', 1100)), failing);
            // This receipt has its own callback, so each receipt's events can be told apart.
            queue.addToQueue(textReceipt("after"), next);

            // The failing job starts and then gets the error instead of completed; the queue still
            // goes on to the next receipt.
            Assert.Equal(new[] { "started WIFI", "error Printer is not responding." }, failing.waitFor(2, 10));
            Assert.Equal(new[] { "started WIFI", "completed WIFI" }, next.waitFor(2, 10));
            HubFixture.waitFor(hubs.hub, from, "printer: after");
        }

        [Fact]
        public async Task aQueuedReceiptFailsWhenThePrinterNeverGetsReady()
        {
            PrinterQueue queue = new PrinterQueue(new MePOSPrinterController(
                await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.NOT_READY_PORT)));
            RecordingCallback callback = new RecordingCallback();

            queue.addToQueue(textReceipt("never"), callback);

            // Unlike the too-long line, this receipt gets no started event: the error is its only
            // event.
            Assert.Equal(new[] { "error Printer is not responding." }, callback.waitFor(1, 30));
            Assert.DoesNotContain(hubs.notReady.getEvents(), e => e.StartsWith("printer: "));
        }

        [Fact]
        public async Task rawTextPrintsUnlessThePrinterIsBusy()
        {
            int from = hubs.hub.getEvents().Length;
            MePOSPrinterController ready = new MePOSPrinterController(await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.PORT));
            MePOSPrinterController notReady = new MePOSPrinterController(await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.NOT_READY_PORT));

            // printRaw gives 0 when the text went out and 2 when the printer is busy; a not-ready
            // printer counts as busy.
            Assert.Equal(0, await ready.printRaw("raw text\n"));
            Assert.Equal(2, await notReady.printRaw("never\n"));

            HubFixture.waitFor(hubs.hub, from, "printer: raw text");
            Assert.DoesNotContain(hubs.notReady.getEvents(), e => e.StartsWith("printer: "));
        }

        [Fact]
        public async Task rawDataGoesToTheSerialPort()
        {
            int from = hubs.hub.getEvents().Length;

            Assert.True(await new MePOSPrinterController(await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.PORT)).sendRAW("to DE9"));

            HubFixture.waitFor(hubs.hub, from, "serial: to DE9");
        }

        [Fact]
        public async Task thePrinterIsBusyWhenItIsNotReady()
        {
            Assert.False(await new MePOSPrinterController(await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.PORT)).isPrinterBusy());
            Assert.True(await new MePOSPrinterController(await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.NOT_READY_PORT)).isPrinterBusy());
        }

        [Fact]
        public async Task theConfigurationPagePrints()
        {
            int from = hubs.hub.getEvents().Length;

            await new MePOSPrinterController(await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.PORT)).printConfigPage();

            HubFixture.waitFor(hubs.hub, from, "printer: CONFIGURATION PAGE");
        }

        [Fact]
        public async Task aDiagnosticLedTakesItsColour()
        {
            int from = hubs.hub.getEvents().Length;
            MePOSLedController leds = new MePOSLedController(await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.PORT));

            // LED_NETWORK with colour 2 is expected to show as diagnostic LED 1 in green.
            Assert.True(await leds.setDiagnosticLed(MePOSDiagnosticLEDS.LED_NETWORK, 2));

            HubFixture.waitFor(hubs.hub, from, "led: diagnostic 1 green");
        }

        [Fact]
        public async Task theCosmeticLedTakesItsColourOnlyWhenConnected()
        {
            int from = hubs.hub.getEvents().Length;
            MePOSLedController leds = new MePOSLedController(await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.PORT));
            MePOSLedController none = new MePOSLedController(await HubFixture.connect(MePOSConnectionType.WIFI, CLOSED_PORT));

            Assert.True(await leds.setCosmeticLedCol(5));
            // This result is not checked. It is the first job on the closed-port connection, and
            // after it setCosmeticLedCol is expected to give false.
            await none.setDiagnosticLed(MePOSDiagnosticLEDS.LED_POWER, 1);
            Assert.False(await none.setCosmeticLedCol(5));

            HubFixture.waitFor(hubs.hub, from, "led: cosmetic yellow");
        }

        [Fact]
        public async Task theNetworkIsConfiguredOverUsbOnly()
        {
            AbstractConnectionManager usb = await MePOSConnectionFactory.getInstance(MePOSConnectionType.USB);
            AbstractConnectionManager wifi = await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.PORT);
            RecordingCallback callback = new RecordingCallback();

            // Network setup over Wi-Fi gives false.
            Assert.False(wifi.MePOSConnectEthernet());
            Assert.True(usb.MePOSConnectWiFi("TestNet", "DHCP", null, "WPA2", "secret", callback));

            // The callback gets five progress steps and then configured.
            Assert.Equal(new[] { "progress 1", "progress 2", "progress 3", "progress 4", "progress 5", "configured" }, callback.waitFor(6, 0));
            Assert.Equal("2", hubs.hub.getSetting("netmode"));
            Assert.Equal("TestNet,wpa2,secret", hubs.hub.getSetting("wifi_conf"));
            Assert.Equal("1", hubs.hub.getSetting("dhcpc"));
        }

        [Fact]
        public async Task theNetworkFactsAreReadOverUsbOnly()
        {
            AbstractConnectionManager usb = await MePOSConnectionFactory.getInstance(MePOSConnectionType.USB);
            AbstractConnectionManager wifi = await HubFixture.connect(MePOSConnectionType.WIFI, HubFixture.PORT);

            Assert.Equal(hubs.hub.dhcpAddress, await usb.MePOSGetAssignedIP());
            Assert.Equal(hubs.hub.macAddress, await usb.getMACAddress());
            Assert.Equal(hubs.hub.getSetting("wifi_conf").Split(',')[0], await usb.getSSID());
            Assert.Equal(hubs.hub.firmware, await usb.getRouterFirmware());
            // Over Wi-Fi each of these reads throws MePOSException.
            await Assert.ThrowsAsync<MePOSException>(() => wifi.MePOSGetAssignedIP());
            await Assert.ThrowsAsync<MePOSException>(() => wifi.getMACAddress());
            await Assert.ThrowsAsync<MePOSException>(() => wifi.getSSID());
            await Assert.ThrowsAsync<MePOSException>(() => wifi.getRouterFirmware());
        }
    }
}
