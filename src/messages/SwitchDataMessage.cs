/*
 * Builds switch-data messages that carry an arbitrary payload, empty or given in advance.
 */
namespace com.dorbeza.meposconnect.messages
{
    class SwitchDataMessage : GAFAMessage
    {
        /// <summary>
        /// Turns one hex digit into its value, with either case accepted for letters. '0' and any
        /// non-hex character both give 0.
        /// </summary>
        private int gethex(char c)
        {
            if (c == '1') return 1;
            if (c == '2') return 2;
            if (c == '3') return 3;
            if (c == '4') return 4;
            if (c == '5') return 5;
            if (c == '6') return 6;
            if (c == '7') return 7;
            if (c == '8') return 8;
            if (c == '9') return 9;
            if (c == 'a' | c == 'A') return 10;
            if (c == 'b' | c == 'B') return 11;
            if (c == 'c' | c == 'C') return 12;
            if (c == 'd' | c == 'D') return 13;
            if (c == 'e' | c == 'E') return 14;
            if (c == 'f' | c == 'F') return 15;
            return 0;
        }

        private const int MIN_SWITCH_PAYLOADSIZE = 0;

        /// <summary>
        /// Unlike the other constructors, this one passes false as the third base argument.
        /// </summary>
        public SwitchDataMessage()
            : base(GAFAMessage.SWITCHDATA, (byte)0, false, 0)
        { }
        public SwitchDataMessage(int size)
            : base(GAFAMessage.SWITCHDATA, (byte)0, true, size)
        { }
        /// <summary>
        /// Treats b as payload only, copying it after the header, unlike the raw-message byte[]
        /// constructors of the other messages. It then sets sizeInBytes to header plus payload.
        /// </summary>
        public SwitchDataMessage(byte[] b)
            : base(GAFAMessage.SWITCHDATA, (byte)0, true, b.Length)
        {
            for (int i = 0; i < b.Length; i++)
            {
                this.payload[GAFAMessage.MESSPAYLOADIX + i] = b[i];
            }
            this.sizeInBytes = b.Length + GAFAMessage.MESSHEADERSIZE;
        }

        public bool isWellFormed()
        {
            // With a minimum payload of 0, any message of at least header length and the
            // switch-data type passes.
            return (base.isWellFormed() && getActualLength() >= (MIN_SWITCH_PAYLOADSIZE + GAFAMessage.MESSHEADERSIZE) && this.getType() == GAFAMessage.SWITCHDATA);
        }

        public string toString()
        {
            return "Switch data " + this.messageType() + " (" + base.toString() + " ) ";
        }
    }
}
