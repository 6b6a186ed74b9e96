using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.messages;

namespace com.dorbeza.meposconnect.message {
    /// <summary>
    /// The with-methods write straight into the GAFAMessage passed in, not into a copy, so the
    /// caller's object changes too.
    /// </summary>
    public class MessageBuilder {

        private GAFAMessage msg;
        private MePOSLogger mLogger;

        public MessageBuilder(GAFAMessage message) {
            this.msg = message;
        }

        public MessageBuilder withSourceChannel(byte channel) {
            this.msg.setSourceChannel(channel);
            return this;
        }

        public MessageBuilder withSourceNode(byte node) {
            this.msg.setSourceNode(node);
            return this;
        }

        public MessageBuilder withDestinyChannel(byte channel) {
            this.msg.setDestChannel(channel);
            return this;
        }

        public MessageBuilder withDestinyNode(byte node) {
            this.msg.setDestNode(node);
            return this;
        }

        public MessageBuilder withTagNumber(byte tagNumber) {
            this.msg.setTag(tagNumber);
            return this;
        }

        /// <summary>
        /// Keeps only the low 8 bits, so 300 becomes 44.
        /// </summary>
        public MessageBuilder withTagNumber(int tagNumber) {
            return withTagNumber((byte)tagNumber);
        }

        public MessageBuilder withType(byte type) {
            this.msg.setType(type);
            return this;
        }

        public MessageBuilder withLogger(MePOSLogger log) {
            this.mLogger = log;
            return this;
        }

        /// <summary>
        /// Encodes with CRC enabled and the 12-bit length, and returns the payload of the first result
        /// only.
        /// </summary>
        public byte[] build() {
            LinkEncoder encoder = new LinkEncoder();
            encoder.setCRCEnable(true);
            encoder.setLengthSize(LinkEncoder.LENGTH_12BIT);

            return encoder.processByteLump(this.msg, 0)[0].payload;
        }


        #region new command set

        public const byte NODE_MEPOS_HOST_DEVICE = 0; // Host device that connects to mePOS e.g. ECR, Tablet, smart phone.)
        public const byte NODE_MEPOS_BRAIN_UNIT = 1; // mePOS brain unit.
        public const byte NODE_WIFI_MODULE = 3; // mePOS WiFi module (IoTBoard).

        public const byte CHANNEL_USB_LINK = 0; // USB communication towards brain unit. (between Host Device or WiFi module and mePOS Brain Unit)
        public const byte CHANNEL_USART0_WIFI = 1; // USART0 communication towards WiFi module.
        public const byte CHANNEL_UART1_PRINTER = 2; // UART1 communication towards build-in receipt or label printer.
        public const byte CHANNEL_USART1_TOWER = 3; // USART1 communication towards  mePOS tower modules.
        public const byte CHANNEL_SPI_UART_A_DE9 = 4; // SPI serial port A communication towards external DE9 serial connector.
        public const byte CHANNEL_SPI_UART_B_RJ45 = 5; // SPI serial port B communication towards external RJ45 serial connector.
        public const byte CHANNEL_DEVICE_ADMINISTRATIVE_FUNCTIONS = 8; // Device administrative function.
        public const byte CHANNEL_IO_BUTTONS_LEDS = 11; // IO, buttons, leds.
        public const byte CHANNEL_CASH_DRAWER = 12; // Cash-drawer.

        /// <summary>
        /// Command codes are ASCII letters, and case matters. For example, 'k' reads the clock and
        /// 'K' sets it, and 'a' and 'A' do the same for port state.
        /// </summary>
        public const byte GET_VERSION_COMMAND = (byte)'v'; //  Get version of device firmware.
        public const byte GET_SERIAL_NUMBER_COMMAND = (byte)'y'; //  Get device serial number and product code.
        public const byte SET_SYSTEM_INFO_COMMAND = (byte)'Y'; //  Set user information for device.
        public const byte GET_SYSTEM_INFO_COMMAND = (byte)'z'; //  Get user information for device.
        public const byte GET_CLOCK_COMMAND = (byte)'k'; //  Get time & date that device is assuming.
        public const byte SET_CLOCK_COMMAND = (byte)'K'; //  Set time & date that mePOS is assuming.
        public const byte NOTIFICATION_RAW_DATA = (byte)'N'; //  Notification of data for device about input pipes – to manage data not captured by USB Link mode.
        public const byte SET_PORT_CONTROL_STATE_COMMAND = (byte)'A'; // Set Port State
        public const byte GET_PORT_CONTROL_STATE_COMMAND = (byte)'a'; // Get Port State
        public const byte RESET_COMMAND = (byte)'G'; // General Reset
        public const byte PING_COMMAND = (byte)'p'; // PING
        public const byte DO_TEST_COMMAND = (byte)'T'; // DO TEST
        public const byte GET_SET_REG_OR_IO_LEVEL = (byte)'I'; // REG or IO 

        #endregion
    }
}
