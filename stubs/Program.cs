// Starts the hub's stand-in: see HubStandIn, and UsbBridge for --usb.
using System;
using System.Threading;

namespace com.dorbeza.meposconnect.stubs
{
    public class Program
    {
        public static void Main(string[] args)
        {
            HubStandIn hub = new HubStandIn();
            int port = 8080;
            string usbPath = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--generic": hub.generic = true; break;
                    case "--usb": usbPath = args[++i]; break;
                    case "--not-ready": hub.notReady = true; break;
                    case "--printer-id": hub.printerId = (byte)Convert.ToInt32(args[++i], 0x10); break;
                    default:
                        Console.Error.WriteLine("usage: MePOSHub.exe [--port N] [--generic] [--usb PATH] [--not-ready] [--printer-id HEX]");
                        Environment.Exit(2);
                        break;
                }
            }
            hub.start(port);
            UsbBridge usb = usbPath == null ? null : new UsbBridge(usbPath, port);
            if (usb != null)
            {
                Console.WriteLine("hub: USB port at " + usbPath);
            }
            Console.WriteLine("hub: Enter or Ctrl-C stops it");
            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; quit.Set(); };
            new Thread(() => { if (Console.ReadLine() != null) quit.Set(); }) { IsBackground = true }.Start();
            quit.WaitOne();
            if (usb != null)
            {
                usb.stop();
            }
            hub.stop();
        }
    }
}
