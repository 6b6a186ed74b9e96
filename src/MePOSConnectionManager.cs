/*
 * Keeps a MePOS hub connection alive over USB serial or WiFi TCP and sends framed messages to it.
 * A one-second timer calls KeepAliveTimedEvent, which tries USB first, then probes WiFi, and
 * records the result in connectionState: -1 before the first tick, then 0 for none, 1 for USB, 2
 * for WiFi. connectUSB and the WiFi branch each start a background read loop that logs received
 * bytes as trimmed hex and clears waiting. The flags mUSBRunning and mWiFiRunning keep those loops
 * alive and are shared by the timer, read and caller threads. write chooses the transport from
 * connectionState, and the WiFi setup methods need state 1, so their AT scripts go out over
 * serial.
 */
using com.dorbeza.meposconnect.byteLumpFramework;
using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.message;
using com.dorbeza.meposconnect.messages;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;

namespace com.dorbeza.meposconnect {
    public class MePOSConnectionManager {

        /// <summary>
        /// Supplied by the public constructor; the protected constructor leaves it null.
        /// </summary>
        private MePOSLogger mLogger;

        /// <summary>
        /// Created and started only by the public constructor, through setKeepAliveTimer.
        /// </summary>
        private System.Timers.Timer keepAliveTimer;

        private const int BAUD_RATE = 115200;

        private const int DATA_BITS = 8;

        /// <summary>
        /// Only the timer handler and disconnectUSB assign it; write and the WiFi setup methods
        /// branch on it.
        /// </summary>
        private int connectionState = -1;

        /// <summary>
        /// Set while a timer tick runs, so a tick that overlaps a slow one returns at once instead
        /// of probing the ports again.
        /// </summary>
        private bool timerRunning;

        /// <summary>
        /// Hub address used by the WiFi probe, the WiFi read thread and each WiFi write; each of
        /// these reads the field when it connects, so a value from setConnectionIPAddress applies
        /// from the next connect on.
        /// </summary>
        private String MePOSIPAddress = "192.168.16.245";

        private Int32 MePOSPort = 8080;

        /// <summary>
        /// Created by connectUSB on the first matching COM port and set back to null by
        /// disconnectUSB.
        /// </summary>
        private SerialPort mPort;

        /// <summary>
        /// True while the serial read loop should run; the worker sets it and disconnectUSB clears
        /// it.
        /// </summary>
        private bool mUSBRunning;

        /// <summary>
        /// True while the WiFi read loop should run; connectUSB clears it, so that loop ends once
        /// USB is up.
        /// </summary>
        private bool mWiFiRunning;

        /// <summary>
        /// Cleared by either read loop whenever non-empty data arrives; no method here sets it to
        /// true.
        /// </summary>
        protected internal bool waiting;

        public MePOSConnectionManager(MePOSLogger log)
        {
            mLogger = log;
            // Polling starts at once, so the first connection attempt comes about one interval
            // (1000 ms) after construction.
            setKeepAliveTimer();
        }

        /// <summary>
        /// For the connection classes, which run on their own: no logger and no keep-alive timer.
        /// </summary>
        protected MePOSConnectionManager()
        { }

        /// <summary>
        /// Returns the same field as getConnectionState.
        /// </summary>
        public int getConnectionStatus()
        {
            return connectionState;
        }

        public void setConnectionIPAddress(String IPAddress)
        {
            MePOSIPAddress = IPAddress;
        }

        public String getConnectionIPAddress()
        {
            return MePOSIPAddress;
        }

        private String MePOSGetAssignedIP()
        {
            return "192.168.16.254";
        }

        #region Connectivity

        /// <summary>
        /// Returns false unless the hub is on USB (state 1); otherwise it sends the whole AT script
        /// in one framed message and returns whether it was sent, without checking any reply.
        /// </summary>
        public bool MePOSConnectWiFi(String SSID, String IPAddress, String netmask, String encryption, String password)
        {
            if (connectionState != 1)
                return false;

            // The AT script is sent between two reset messages, byte 4 set to 2 before it and to 1
            // after it, with pauses of 500 ms and 250 ms.
            resetWifiToCommandMode();

            try
            {
                Thread.Sleep(500);
            }
            catch (ThreadInterruptedException e)
            { }

            // Every command ends in CR LF, and the whole script is joined into one string that
            // becomes a single message.
            String atMessage = "at+netmode=2\r\n";
            atMessage += "at+wifi_conf=" + SSID + ","
                    + encryption.ToLower() + "," + password + "\r\n";

            // Only the exact string "DHCP" selects DHCP; any other value, "dhcp" included, is sent
            // as a static address with the netmask and a fixed gateway.
            if (IPAddress == "DHCP")
            {
                atMessage += "at+dhcpc=1\r\n";
            }
            else
            {
                atMessage += "at+dhcpc=0\r\n";
                atMessage += "at+net_ip=" + IPAddress + "," + netmask + ",192.168.11.1\r\n";
            }

            atMessage += "at+remoteip=192.168.11.245\r\n";
            atMessage += "at+remoteport=8080\r\n";
            atMessage += "at+remotepro=tcp\r\n";
            atMessage += "at+timeout=0\r\n";
            atMessage += "at+mode=server\r\n";

            // at+uart carries the same 115200 baud and 8 data bits as BAUD_RATE and DATA_BITS,
            // with no parity and one stop bit as on the local port.
            atMessage += "at+uart=115200,8,n,1\r\n";
            atMessage += "at+uartpacklen=64\r\n";
            atMessage += "at+uartpacktimeout=10\r\n";
            atMessage += "at+net_commit=1\r\n";
            atMessage += "at+reconn=1\r\n";

            LinkEncoder encoder = new LinkEncoder();
            encoder.setCRCEnable(true);
            encoder.setLengthSize(LinkEncoder.LENGTH_12BIT);

            // Encoding.ASCII gives one byte per character and replaces non-ASCII characters in
            // SSID or password with '?'.
            SwitchDataMessage message = new SwitchDataMessage(Encoding.ASCII.GetBytes(atMessage));
            message.setSourceChannel(0);
            message.setSourceNode(3);
            message.setDestChannel(MessageBuilder.CHANNEL_USART0_WIFI);
            message.setDestNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT);
            message.setTag(1);

            // Only the first ByteLump's payload is written.
            ByteLump[] lump = encoder.processByteLump(message, 0);
            int send = write(lump[0].payload, 1000);
            mLogger.log("Sent at message, " + send + " bytes.");

            try
            {
                Thread.Sleep(250);
            }
            catch (ThreadInterruptedException e)
            { }

            resetWifiToNormalMode();

            return send > 0;
        }

        /// <summary>
        /// Runs the same sequence as MePOSConnectWiFi with a different script: netmode=3, a DHCP
        /// server (dhcpd) with a fixed range, and fixed local addresses. It returns false unless
        /// the state is 1, and otherwise returns whether the script was sent.
        /// </summary>
        public bool MePOSSetAccessPoint(String SSID, String encryption, String password)
        {
            if (connectionState != 1)
            {
                return false;
            }
            resetWifiToCommandMode();

            try
            {
                Thread.Sleep(500);
            }
            catch (ThreadInterruptedException e)
            { }

            String atMessage = "at+netmode=3\r\n";
            // Unlike MePOSConnectWiFi, encryption is inserted without lower-casing.
            atMessage += "at+wifi_conf=" + SSID + ","
                    + encryption + "," + password + "\r\n";
            atMessage += "at+dhcpd=1\r\n";
            atMessage += "at+dhcpd_ip=192.168.16.100,192.168.16.200,255.255.255.0,192.168.16.254\r\n";
            atMessage += "at+dhcpd_dns=192.168.16.254,8.8.8.8\r\n";
            atMessage += "at+dhcpd_time=86400\r\n";
            atMessage += "at+net_ip=192.168.16.254,255.255.255.0,192.168.16.254\r\n";
            atMessage += "at+net_dns=192.168.16.254,8.8.8.8\r\n";
            atMessage += "at+remoteip=192.168.11.245\r\n";
            atMessage += "at+remoteport=8080\r\n";
            atMessage += "at+remotepro=tcp\r\n";
            atMessage += "at+timeout=0\r\n";
            atMessage += "at+mode=server\r\n";

            atMessage += "at+uart=115200,8,n,1\r\n";
            atMessage += "at+uartpacklen=64\r\n";
            atMessage += "at+uartpacktimeout=10\r\n";
            atMessage += "at+net_commit=1\r\n";
            atMessage += "at+reconn=1\r\n";

            LinkEncoder encoder = new LinkEncoder();
            encoder.setCRCEnable(true);
            encoder.setLengthSize(LinkEncoder.LENGTH_12BIT);

            SwitchDataMessage message = new SwitchDataMessage(Encoding.ASCII.GetBytes(atMessage));
            message.setSourceChannel(0);
            message.setSourceNode(3);
            message.setDestChannel(MessageBuilder.CHANNEL_USART0_WIFI);
            message.setDestNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT);
            message.setTag(1);

            ByteLump[] lump = encoder.processByteLump(message, 0);
            int send = write(lump[0].payload, 1000);
            mLogger.log("Sent at message, " + send + " bytes.");

            try
            {
                Thread.Sleep(250);
            }
            catch (ThreadInterruptedException e)
            { }

            resetWifiToNormalMode();

            return send > 0;
        }

        /// <summary>
        /// Builds a ResetMessage(6) for the administrative channel that differs from
        /// resetWifiToNormalMode only at byte 4, which is 2 here and 1 there. It goes through
        /// write, so connectionState picks the transport, and the sent count is only logged.
        /// </summary>
        private void resetWifiToCommandMode()
        {
            LinkEncoder encoder = new LinkEncoder();
            encoder.setCRCEnable(true);
            encoder.setLengthSize(LinkEncoder.LENGTH_12BIT);

            ResetMessage resetToCommandMessage = new ResetMessage(6);
            resetToCommandMessage.setByteValue(4, 2);
            resetToCommandMessage.setByteValue(5, 0);
            resetToCommandMessage.setSourceChannel(0);
            resetToCommandMessage.setSourceNode(3);
            resetToCommandMessage.setDestChannel(MessageBuilder.CHANNEL_DEVICE_ADMINISTRATIVE_FUNCTIONS);
            resetToCommandMessage.setDestNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT);

            ByteLump[] lump = encoder.processByteLump(resetToCommandMessage, 0);

            int send = write(lump[0].payload, 1000);
            mLogger.log("Sent reset message, " + send + " bytes.");
        }

        /// <summary>
        /// Both setup methods send this 250 ms after the script; a failed send shows only as 0 in
        /// the log.
        /// </summary>
        private void resetWifiToNormalMode()
        {
            LinkEncoder encoder = new LinkEncoder();
            encoder.setCRCEnable(true);
            encoder.setLengthSize(LinkEncoder.LENGTH_12BIT);

            ResetMessage resetToNormalMessage = new ResetMessage(6);
            resetToNormalMessage.setByteValue(4, 1);
            resetToNormalMessage.setByteValue(5, 0);
            resetToNormalMessage.setSourceChannel(0);
            resetToNormalMessage.setSourceNode(3);
            resetToNormalMessage.setDestChannel(MessageBuilder.CHANNEL_DEVICE_ADMINISTRATIVE_FUNCTIONS);
            resetToNormalMessage.setDestNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT);

            ByteLump[] lump = encoder.processByteLump(resetToNormalMessage, 0);

            int send = write(lump[0].payload, 1000);
            mLogger.log("Sent reset message, " + send + " bytes.");
        }

        /// <summary>
        /// Runs on a thread-pool thread each second; every exit path clears timerRunning, and a log
        /// line is written only when the state changes.
        /// </summary>
        private void KeepAliveTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (timerRunning) return;

            timerRunning = true;

            // While the serial loop runs, the tick trusts mUSBRunning and does not touch the port;
            // a read error in that loop calls disconnectUSB, which clears the flag, so the next
            // tick searches again.
            if (mUSBRunning)
            { // already connected, just verify that the connection hasn't been dropped.
                if (connectionState != 1)
                    mLogger.log("Connection Manager - USB is connected");

                connectionState = 1;
                timerRunning = false;
                return;
            }

            // first, try the USB connection.
            if (connectUSB())
            {
                if (connectionState != 1)
                    mLogger.log("Connection Manager - USB is connected");

                connectionState = 1;
                timerRunning = false;
                return;
            }

            // next, try the WiFi connection.
            else if (connectWiFi())
            {
                // The read thread starts only on the change into state 2, so staying on WiFi
                // across ticks starts no second thread.
                if (connectionState != 2)
                {
                    mLogger.log("Connection Manager - WiFi is connected");

                    Thread t = new Thread(() =>
                    {
                        mLogger.log("Wifi read thread started.");

                        mWiFiRunning = true;
                        TcpClient wifiClient = new TcpClient();
                        try
                        {
                            // A failed connect is ignored; GetStream then throws on the
                            // unconnected client, which clears mWiFiRunning and ends the loop
                            // after one pass.
                            wifiClient.Connect(MePOSIPAddress, MePOSPort);
                        }
                        catch (SocketException e1)
                        { }

                        // Reads until a failed connect or read clears mWiFiRunning, or until
                        // connectUSB clears it when USB takes over.
                        while (mWiFiRunning)
                        {
                            // A new buffer each pass leaves no stale bytes; at most 1024 bytes are
                            // taken per read, and any more stay in the stream for the next pass.
                            Byte[] buffer = new Byte[1024];
                            try
                            {
                                wifiClient.GetStream().Read(buffer, 0, 1024);
                            }
                            catch (Exception e1)
                            {
                                mWiFiRunning = false;
                            }

                            // The hex string is stripped of trailing zero bytes, so a buffer of
                            // all zero bytes becomes empty and is not logged.
                            String response = bytesToHex(buffer);
                            response = trim(new StringBuilder(response), '0');

                            if (response.Length > 0)
                            {
                                mLogger.log("Bytes received: " + response);
                                waiting = false;
                            }
                            Thread.Sleep(250);
                        }

                        try
                        {
                            wifiClient.Close();
                        }
                        catch (SocketException e1)
                        { }
                    });
                    t.Start();
                }

                connectionState = 2;
                timerRunning = false;
                return;
            }

            // Neither USB nor WiFi answered on this tick.
            if (connectionState != 0)
            {
                mLogger.log("Connection Manager - No MePOS connected");
            }

            connectionState = 0;

            timerRunning = false;
        }

        private void setKeepAliveTimer()
        {
            // System.Timers.Timer repeats by default, so Elapsed fires every 1000 ms; nothing here
            // stops it.
            keepAliveTimer = new System.Timers.Timer();
            keepAliveTimer.Elapsed += KeepAliveTimedEvent;
            keepAliveTimer.Interval = 1000;
            keepAliveTimer.Start();
        }

        #endregion

        #region USB Connection handling

        /// <summary>
        /// Walks two key levels under HKLM\SYSTEM\CurrentControlSet\Enum and, for each key whose
        /// name matches the pattern, collects PortName from the Device Parameters key of every
        /// instance. The '.' matches any single character, so "VID_2C8E&amp;PID_2404" matches; the
        /// match ignores case and is anchored only at the start. With no match the list is empty.
        /// </summary>
        protected List<String> ComPortNames(String VID, String PID)
        {
            var usbRegex = new Regex(string.Format("^VID_{0}.PID_{1}", VID, PID), RegexOptions.IgnoreCase);
            var ports = new List<String>();

            RegistryKey enumKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");
            foreach (string subkey in enumKey.GetSubKeyNames())
            {
                RegistryKey usb = enumKey.OpenSubKey(subkey);
                foreach (string subsubkey in usb.GetSubKeyNames())
                {
                    if (usbRegex.Match(subsubkey).Success)
                    {
                        RegistryKey dev = usb.OpenSubKey(subsubkey);
                        foreach (string final in dev.GetSubKeyNames())
                        {
                            RegistryKey instanceKey = dev.OpenSubKey(final);
                            RegistryKey param = instanceKey.OpenSubKey("Device Parameters");
                            ports.Add((String)param.GetValue("PortName"));
                            param.Close();
                            instanceKey.Close();
                        }
                        dev.Close();
                    }
                }
                usb.Close();
            }
            enumKey.Close();

            return ports;
        }

        /// <summary>
        /// The result of connectUSB is discarded.
        /// </summary>
        public void SetUSBPort()
        {
            connectUSB();
        }

        protected bool connectUSB()
        {
            // Only the first port found is used, in registry order.
            List<String> ports = ComPortNames("2C8E", "2404");

            if (!ports.Any())
            {
                mLogger.log("Unable to find connected MePOS");
                return false;
            }

            // An open port already has its read loop.
            if (mPort != null && mPort.IsOpen) return true;

            try
            {
                // The port object is made once and reopened on later calls, so a different port
                // name is only picked up after disconnectUSB has set mPort to null.
                if (mPort == null)
                {
                    mPort = new SerialPort();
                    mPort.PortName = ports[0];
                    mPort.BaudRate = BAUD_RATE;
                    mPort.DataBits = DATA_BITS;
                    mPort.StopBits = StopBits.One;
                    mPort.Parity = Parity.None;
                }
                if (mPort != null)
                {
                    mPort.Open();
                }
            }
            catch (Exception e)
            {
                mLogger.log("Unable to open port - " + ports[0] + " " + e.Message);
            }

            // An error from Open is logged and execution continues, so this check is what reports
            // failure.
            if (!mPort.IsOpen)
            {
                mLogger.log("Unable to open port - " + ports[0]);
                return false;
            }

            mLogger.log("Port " + ports[0] + " opened successfully. Starting polling thread...");

            // Clearing this ends the WiFi read loop once its current read returns, so only the
            // serial loop keeps reading.
            mWiFiRunning = false;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate (Object o, DoWorkEventArgs args)
            {

                mLogger.log("Serial read thread started.");

                // Set inside the worker rather than before RunWorkerAsync, so it becomes true only
                // when the loop actually starts.
                mUSBRunning = true;

                byte[] r_buffer = new byte[1024];

                while (mUSBRunning)
                {
                    try
                    {
                        // Cleared first, so bytes left over from an earlier read do not show up
                        // again.
                        Array.Clear(r_buffer, 0, r_buffer.Length);
                        // SerialPort's default ReadTimeout is infinite, so this blocks until at
                        // least one byte arrives; at most 1000 bytes are read per pass.
                        mPort.Read(r_buffer, 0, 1000);
                    }
                    catch (IOException e)
                    {
                        // disconnectUSB clears mUSBRunning and sets the state to 0, so the loop
                        // ends after this pass and the next tick looks for the port again.
                        disconnectUSB();
                        mLogger.log("Error reading USB port - " + e.Message);
                    }

                    // For example, bytes 02 41 followed by 1022 zero bytes are logged as "0241";
                    // data that really ends in zero bytes loses them in the log too.
                    String response = bytesToHex(r_buffer);
                    response = trim(new StringBuilder(response), '0');

                    if (response.Length > 0)
                    {
                        mLogger.log("Bytes received: " + response);
                        waiting = false;
                    }
                }

            };
            worker.RunWorkerAsync();

            mLogger.log("MePOS USB connection successful!");

            return true;
        }

        /// <summary>
        /// If Close throws IOException, the assignments after it are skipped, so mPort, the state
        /// and mUSBRunning keep their values; the final log line is written either way.
        /// </summary>
        protected void disconnectUSB()
        {
            try
            {
                mPort.Close();
                mPort = null;
                connectionState = 0;
                mUSBRunning = false;
            }
            catch (IOException e)
            {
                mLogger.log("USB Disconnect error - " + e.Message);
            }

            mLogger.log("MePOS USB disconnected.");
        }

        #endregion

        #region WiFi Connection handling

        /// <summary>
        /// Only a SocketException counts as failure, and a failed probe also clears mWiFiRunning.
        /// </summary>
        private bool connectWiFi()
        {
            try
            {
                TcpClient wifiClient = new TcpClient();
                wifiClient.Connect(MePOSIPAddress, MePOSPort);
                wifiClient.Close();
            }
            catch (SocketException e1)
            {
                mWiFiRunning = false;
                return false;
            }
            return true;
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Two lowercase hex digits per byte, for example {0x0A, 0xFF} gives "0aff", and an empty
        /// array gives "".
        /// </summary>
        private static String bytesToHex(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }

        /// <summary>
        /// Strips pairs of toTrim only from the end (off stays 0), so that a hex string loses
        /// whole bytes. For example "0a1000" becomes "0a10".
        /// </summary>
        private String trim(StringBuilder s, char toTrim)
        {
            if (s.Length == 0)
            {
                return "";
            }

            int len = s.Length;
            int st = s.Length;
            int off = 0;

            // For an all-zero "0000", st goes 4, 2, 0 and the result is empty; in "a0" the last
            // pair is not "00", so it is kept.
            while ((off < st - 1) && (s[st - 1] == toTrim) && (s[st - 2] == toTrim))
            {
                st -= 2;
            }

            if (off > 0 || st < len)
            {
                // The substring keeps the first st characters, the part left after trimming.
                return s.ToString().Substring(off, st);
            }
            return s.ToString();
        }

        #endregion

        #region Data handling

        /// <summary>
        /// Returns the number of bytes sent, 0 when nothing was. In state 1 it writes to serial, in
        /// state 2 it opens a new TCP connection for each call, and in any other state it sends
        /// nothing.
        /// </summary>
        public int write(byte[] buffer, int timeout)
        {
            int sent = 0;
            // Serial errors are swallowed, so a failed serial write returns 0.
            if (connectionState == 1)
            {
                try
                {
                    mPort.Write(buffer, 0, buffer.Length);
                    sent = buffer.Length;
                }
                catch (Exception e)
                { }
            }
            else if (connectionState == 2)
            {
                Thread t = new Thread(() =>
                {
                    TcpClient wifiClient = new TcpClient();
                    try {
                        wifiClient.Connect(MePOSIPAddress, MePOSPort);

                        wifiClient.GetStream().Write(buffer, 0, buffer.Length);
                        wifiClient.GetStream().Flush();
                        sent = buffer.Length;

                        wifiClient.Close();
                    }
                    catch (Exception e)
                    {
                        wifiClient.Close();
                    }
                });
                t.Start();
                // Join blocks the caller until the TCP thread ends, so sent holds its final value
                // when returned.
                t.Join();
            }
            return sent;
        }

        #endregion


        /// <summary>
        /// Same value as getConnectionStatus.
        /// </summary>
        public int getConnectionState()
        {
            return connectionState;
        }
    }
}
