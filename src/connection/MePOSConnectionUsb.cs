/*
 * Shares one serial connection: getInstance creates it lazily and reopens the port whenever it is
 * missing or closed. openConnection takes the first port that ComPortNames returns and opens it at
 * 115200 baud, 8 data bits, no parity and one stop bit. Failures are logged and recorded in
 * connectionState instead of being thrown. Reads and writes call the SerialPort synchronously and
 * hand back already completed tasks, and a read that times out counts as zero bytes.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading.Tasks;

namespace com.dorbeza.meposconnect.connection {
    /// <summary>
    /// Reaches the hub over its USB serial port, found in the registry by the hub's VID and PID.
    /// There is one instance, since there is one port.
    /// </summary>
    public class MePOSConnectionUsb : AbstractConnectionManager {
        private const int BAUD_RATE = 115200;

        private static MePOSConnectionUsb instance;

        private SerialPort port;

        private MePOSConnectionUsb() {
            type = MePOSConnectionType.USB;
        }

        /// <summary>
        /// Opens the port when it is not open; getConnectionStatus tells whether that worked.
        /// </summary>
        public static async Task<MePOSConnectionUsb> getInstance() {
            if(instance == null) {
                instance = new MePOSConnectionUsb();
            }
            // A port whose Open threw stays assigned but closed, so the next getInstance call
            // retries the open; after disconnect, the same check reopens it.
            if(instance.port == null || !instance.port.IsOpen) {
                await instance.openConnection();
            }
            return instance;
        }

        public override void disconnect() {
            closeConnection();
        }

        protected override Task openConnection() {
            // The state is reset first, so a missing hub or a failed Open leaves it at
            // STATUS_NOT_CONNECTED.
            connectionState = Constants.Status.STATUS_NOT_CONNECTED;
            List<string> ports = ComPortNames("2C8E", "2404");
            if(ports.Count == 0) {
                mLogger.log("Unable to find connected MePOS");
                return Task.FromResult(0);
            }
            try {
                port = new SerialPort(ports[0], BAUD_RATE, Parity.None, 8, StopBits.One);
                port.ReadTimeout = TIMEOUT;
                port.Open();
                connectionState = Constants.Status.STATUS_CONNECTED_USB;
            } catch(Exception e) {
                mLogger.log("Unable to open port - " + ports[0] + " " + e.Message);
            }
            return Task.FromResult(0);
        }

        protected override void closeConnection() {
            if(port != null) {
                // With no port ever created, only the state changes.
                port.Close();
            }
            connectionState = Constants.Status.STATUS_NOT_CONNECTED;
        }

        protected override Task<int> writeToMePOS(byte[] input) {
            port.Write(input, 0, input.Length);
            return Task.FromResult(input.Length);
        }

        protected override Task<int> readFromMePOS(byte[] output) {
            return readFromMePOS(output, TIMEOUT);
        }

        /// <summary>
        /// Waits at most timeout milliseconds for data, then returns 0.
        /// </summary>
        protected override Task<int> readFromMePOS(byte[] output, int timeout) {
            // The timeout is set again on every read, so a short wait given to one call does not
            // carry over to TIMEOUT reads. Read returns as soon as any bytes arrive, possibly
            // fewer than output can hold; for example, a 500 ms read with nothing sent returns 0
            // after 500 ms.
            port.ReadTimeout = timeout;
            try {
                return Task.FromResult(port.Read(output, 0, output.Length));
            } catch(TimeoutException) {
                return Task.FromResult(0);
            }
        }

        /// <summary>
        /// Raw reads take exactly the same path as ordinary reads here, with the default TIMEOUT.
        /// </summary>
        protected override Task<int> readFromMePOSRaw(byte[] output) {
            return readFromMePOS(output, TIMEOUT);
        }
    }
}
