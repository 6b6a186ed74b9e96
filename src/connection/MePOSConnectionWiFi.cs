using System.Net.Sockets;
using System.Threading.Tasks;

namespace com.dorbeza.meposconnect.connection {
    /// <summary>
    /// Reaches the hub, or a plain network printer, over TCP at the address and port set on it.
    /// The socket is opened on first use, since the factory hands the instance out before the
    /// caller sets the address.
    /// </summary>
    public class MePOSConnectionWiFi : AbstractConnectionManager {
        private TcpClient client;

        public MePOSConnectionWiFi() {
            type = MePOSConnectionType.WIFI;
        }

        public MePOSConnectionWiFi withType(MePOSConnectionType type) {
            this.type = type;
            return this;
        }

        public override void disconnect() {
            closeConnection();
        }

        protected override Task openConnection() {
            client = new TcpClient();
            try {
                client.Connect(MePOSIPAddress, MePOSPort);
            } catch(SocketException) {
                client = null;
                connectionState = Constants.Status.STATUS_NOT_CONNECTED;
                throw;
            }
            connectionState = Constants.Status.STATUS_CONNECTED_WIFI;
            return Task.FromResult(0);
        }

        protected override void closeConnection() {
            if(client != null) {
                client.Close();
                client = null;
            }
            connectionState = Constants.Status.STATUS_NOT_CONNECTED;
        }

        private async Task<NetworkStream> getStream() {
            if(client == null) {
                await openConnection();
            }
            return client.GetStream();
        }

        protected override async Task<int> writeToMePOS(byte[] input) {
            (await getStream()).Write(input, 0, input.Length);
            return input.Length;
        }

        protected override Task<int> readFromMePOS(byte[] output) {
            return readFromMePOS(output, TIMEOUT);
        }

        /// <summary>
        /// Waits at most timeout milliseconds for data, then returns 0.
        /// </summary>
        protected override async Task<int> readFromMePOS(byte[] output, int timeout) {
            NetworkStream stream = await getStream();
            if(!client.Client.Poll(timeout * 1000, SelectMode.SelectRead)) {
                return 0;
            }
            return stream.Read(output, 0, output.Length);
        }

        protected override Task<int> readFromMePOSRaw(byte[] output) {
            return readFromMePOS(output, TIMEOUT);
        }
    }
}
