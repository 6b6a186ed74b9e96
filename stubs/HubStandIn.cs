// Stand-in for the hub device: its printer, DE9 serial port, network module and LEDs, reached over
// TCP on 127.0.0.1 as the hub's Wi-Fi module offers them. Frames are read with the library's own
// LinkDecoder16 and answered with its MessageBuilder. Every answer comes from what was sent and
// from the stand-in's own settings. Each event is printed as one line and kept in events.
using com.dorbeza.meposconnect.byteLumpFramework;
using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.message;
using com.dorbeza.meposconnect.messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace com.dorbeza.meposconnect.stubs
{
    public class HubStandIn
    {
        private const byte ESC = 0x1B;
        private const byte GS = 0x1D;
        private static readonly string[] DIAGNOSTIC_COLOURS = { "off", "red", "green", "amber" };
        private static readonly string[] COSMETIC_COLOURS = { "off", "red", "blue", "magenta", "green", "yellow", "cyan", "white" };
        private static readonly int[] DIAGNOSTIC_LEDS = { 0, 1, 2, 3, 8, 9, 10 };

        public bool generic;
        public bool notReady;
        public byte printerId = 0x20;
        public string macAddress = "02:00:00:4d:50:01";
        public string firmware = "standin-1.0";
        public string dhcpAddress = "10.0.0.2";

        private readonly List<string> events = new List<string>();
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        private readonly List<byte> job = new List<byte>();
        private TcpListener listener;
        private bool commandMode;
        private string storedPdf417 = "";

        public HubStandIn()
        {
            restoreDefaults();
        }

        public void start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
            show("hub: listening on 127.0.0.1:" + port + (generic ? " as a plain network printer" : ""));
        }

        public void stop()
        {
            listener.Stop();
        }

        public string[] getEvents()
        {
            lock (events)
            {
                return events.ToArray();
            }
        }

        public string getSetting(string name)
        {
            lock (events)
            {
                return settings[name];
            }
        }

        private void show(string line)
        {
            lock (events)
            {
                events.Add(line);
                Console.WriteLine(line);
            }
        }

        private void serve(TcpClient client)
        {
            LinkDecoder16 decoder = new LinkDecoder16();
            decoder.setCRCEnable(true);
            decoder.setLengthSize(1);
            byte[] buffer = new byte[4096];
            // A plain printer has no frames: what it gets is shown once the sender pauses or leaves.
            List<byte> received = new List<byte>();
            try
            {
                using (NetworkStream stream = client.GetStream())
                {
                    int read;
                    do
                    {
                        if (received.Count > 0 && !client.Client.Poll(300000, SelectMode.SelectRead))
                        {
                            showReceived(received);
                        }
                        read = stream.Read(buffer, 0, buffer.Length);
                        if (generic)
                        {
                            received.AddRange(buffer.Take(read));
                            continue;
                        }
                        lock (events)
                        {
                            foreach (ByteLump frame in decoder.processByteLump(new ByteLump(buffer, 0, read), 0))
                            {
                                byte[] reply = handle(new GAFAMessage(frame.payload));
                                if (reply != null)
                                {
                                    stream.Write(reply, 0, reply.Length);
                                }
                            }
                        }
                    } while (read > 0);
                }
            }
            catch (System.IO.IOException)
            {
            }
            showReceived(received);
            client.Close();
        }

        private void showReceived(List<byte> received)
        {
            lock (events)
            {
                printerData(received.ToArray());
            }
            received.Clear();
        }

        /// <summary>
        /// Acts on one message and gives the framed reply, or null when the message has none.
        /// </summary>
        private byte[] handle(GAFAMessage message)
        {
            byte[] content = message.getMessageSpecificContent();
            char type = (char)message.getType();
            switch (message.getDestChannel())
            {
                case MessageBuilder.CHANNEL_UART1_PRINTER:
                    if (type == 'a')
                    {
                        byte[] status = new byte[18];
                        status[6] = (byte)(notReady ? 0 : 4);
                        return reply(message, 'a', status, message.getSourceNode());
                    }
                    if (content.Length >= 2 && content[0] == GS && content[1] == 'I')
                    {
                        return reply(message, 'N', new[] { printerId }, 3);
                    }
                    if (content.Length == 0 && message.getTag() == 0)
                    {
                        printerData(job.ToArray());
                        job.Clear();
                        show("printer: [end of job]");
                        return null;
                    }
                    job.AddRange(content);
                    return reply(message, 'N', new byte[0], message.getSourceNode());
                case MessageBuilder.CHANNEL_SPI_UART_A_DE9:
                    show("serial: " + Encoding.ASCII.GetString(content));
                    return reply(message, 'N', new byte[0], message.getSourceNode());
                case MessageBuilder.CHANNEL_DEVICE_ADMINISTRATIVE_FUNCTIONS:
                    if (type == 'G' && content.Length > 4)
                    {
                        commandMode = content[4] == 2;
                        show("module: " + (commandMode ? "command" : "normal") + " mode");
                    }
                    return null;
                case MessageBuilder.CHANNEL_USART0_WIFI:
                    return commandMode ? atCommands(message, Encoding.ASCII.GetString(content)) : null;
                case MessageBuilder.CHANNEL_IO_BUTTONS_LEDS:
                    leds(message);
                    return null;
            }
            return null;
        }

        private byte[] reply(GAFAMessage request, char type, byte[] content, byte destinationNode)
        {
            byte[] m = new byte[4 + content.Length];
            m[0] = (byte)(destinationNode << 4 | request.getSourceChannel());
            m[1] = (byte)(request.getDestNode() << 4 | request.getDestChannel());
            m[2] = (byte)type;
            m[3] = (byte)(0x80 | request.getTag());
            content.CopyTo(m, 4);
            return new MessageBuilder(new GAFAMessage(m)).build();
        }

        /// <summary>
        /// Each line "at+name=value" is answered with the line, then the value asked for with "?"
        /// or "ok".
        /// </summary>
        private byte[] atCommands(GAFAMessage message, string text)
        {
            List<byte> replies = new List<byte>();
            foreach (string line in text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Substring(line.IndexOf('+') + 1).Split(new[] { '=' }, 2);
                string name = parts[0];
                string value = parts.Length > 1 ? parts[1] : "";
                string answer = "ok";
                if (value == "?")
                {
                    answer = query(name);
                    show("module: " + name + "? -> " + answer);
                }
                else if (name == "default")
                {
                    restoreDefaults();
                    show("module: defaults restored");
                }
                else if (name == "reboot")
                {
                    show("module: rebooted with netmode=" + settings["netmode"]);
                }
                else if (name == "out_trans")
                {
                    commandMode = false;
                    show("module: normal mode");
                }
                else
                {
                    settings[name] = value;
                    show("module: " + name + "=" + value);
                }
                replies.AddRange(reply(message, 'N', Encoding.ASCII.GetBytes(line + "\r\n" + answer + "\r\n"), message.getSourceNode()));
            }
            return replies.ToArray();
        }

        private string query(string name)
        {
            switch (name)
            {
                case "Get_MAC":
                    return macAddress;
                case "ver":
                    return firmware;
                case "net_wanip":
                    return settings["dhcpc"] == "1" ? dhcpAddress : settings["net_ip"];
                default:
                    string value;
                    return settings.TryGetValue(name, out value) ? value : "";
            }
        }

        private void restoreDefaults()
        {
            settings.Clear();
            settings["netmode"] = "2";
            settings["wifi_conf"] = "MePOSHub,wpa2,standin";
            settings["dhcpc"] = "1";
            settings["net_ip"] = "10.0.0.3,255.255.255.0,10.0.0.1";
        }

        /// <summary>
        /// The signal word at offset 24 tells which lines are set, the value word at 28 how.
        /// </summary>
        private void leds(GAFAMessage message)
        {
            long sig = message.get32BitPayloadValue(24);
            long val = message.get32BitPayloadValue(28);
            foreach (int led in DIAGNOSTIC_LEDS)
            {
                if ((sig >> (2 * led) & 3) != 0)
                {
                    show("led: diagnostic " + led + " " + DIAGNOSTIC_COLOURS[val >> (2 * led) & 3]);
                }
            }
            if ((sig & 0x700) != 0)
            {
                long colour = (val >> 9 & 1) | (val >> 8 & 1) << 1 | (val >> 10 & 1) << 2;
                show("led: cosmetic " + COSMETIC_COLOURS[colour]);
            }
        }

        /// <summary>
        /// Shows what the printer makes of the bytes: each line of text, and each barcode, image band,
        /// feed and cut in brackets.
        /// </summary>
        private void printerData(byte[] data)
        {
            StringBuilder text = new StringBuilder();
            int i = 0;
            while (i < data.Length)
            {
                byte b = data[i];
                byte next = i + 1 < data.Length ? data[i + 1] : (byte)0;
                if (b == '\n')
                {
                    show("printer: " + text);
                    text.Clear();
                    i++;
                }
                else if (b == ESC && next == '*')
                {
                    int width = data[i + 3] | data[i + 4] << 8;
                    show("printer: [image band " + width + " dots wide]");
                    i += 5 + 3 * width + 1;
                }
                else if (b == ESC && (next == 'i' || next == 'm'))
                {
                    show("printer: [" + (next == 'i' ? "full" : "partial") + " cut]");
                    i += 2;
                }
                else if (b == GS && next == 'k')
                {
                    int end = Array.IndexOf(data, (byte)0, i + 3);
                    end = end < 0 ? data.Length : end;
                    string kind = data[i + 2] == 0 ? "UPC-A" : data[i + 2] == 4 ? "CODE39" : "PDF417";
                    show("printer: [barcode " + kind + " " + Encoding.ASCII.GetString(data, i + 3, end - i - 3) + "]");
                    i = end + 1;
                }
                else if (b == GS && next == '(')
                {
                    int length = data[i + 3] | data[i + 4] << 8;
                    if (data[i + 6] == 0x50)
                    {
                        storedPdf417 = Encoding.ASCII.GetString(data, i + 8, length - 3);
                    }
                    else
                    {
                        show("printer: [barcode PDF417 " + storedPdf417 + "]");
                    }
                    i += 5 + length;
                }
                else if (b == 0x14)
                {
                    show("printer: [feed " + next + " lines]");
                    i += 2;
                }
                else if (b == 0x1F && next == 't')
                {
                    show("printer: CONFIGURATION PAGE");
                    show("printer: printer id 0x" + printerId.ToString("x2") + ", " + (notReady ? "not ready" : "ready"));
                    i += 2;
                }
                else if (b == ESC || b == GS || b == 0x1F)
                {
                    i += 3;
                }
                else
                {
                    if (b >= 0x20)
                    {
                        text.Append(b == 0x80 ? '€' : (char)b);
                    }
                    i++;
                }
            }
            if (text.Length > 0)
            {
                show("printer: " + text);
            }
        }
    }
}
