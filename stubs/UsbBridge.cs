// Stand-in for the hub's USB cable: a pseudo-terminal at a path, bridged by socat to the hub
// stand-in's TCP port, and registered in Mono's registry under the hub's VID and PID, as Windows
// registers the hub's serial port.
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;

namespace com.dorbeza.meposconnect.stubs
{
    public class UsbBridge
    {
        private const string DEVICE_KEY = @"SYSTEM\CurrentControlSet\Enum\USB\VID_2C8E&PID_2404\standin";

        private readonly string path;
        private readonly int port;
        private Process socat;
        private volatile bool running = true;

        public UsbBridge(string path, int port)
        {
            this.path = path;
            this.port = port;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DEVICE_KEY + @"\Device Parameters"))
            {
                key.SetValue("PortName", path);
            }
            new Thread(keepBridgeUp) { IsBackground = true }.Start();
            // Gives socat the time to make the link before anyone looks for the port.
            for (int i = 0; i < 50 && !System.IO.File.Exists(path); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// socat ends when the last user of the terminal closes it, so it is started again.
        /// </summary>
        private void keepBridgeUp()
        {
            while (running)
            {
                socat = Process.Start(new ProcessStartInfo("socat",
                    "pty,raw,echo=0,link=" + path + " tcp:127.0.0.1:" + port) { UseShellExecute = false });
                socat.WaitForExit();
            }
        }

        public void stop()
        {
            running = false;
            Registry.LocalMachine.DeleteSubKeyTree(DEVICE_KEY, false);
            if (socat != null && !socat.HasExited)
            {
                socat.Kill();
            }
        }
    }
}
