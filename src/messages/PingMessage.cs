/*
 * Builds ping messages: an empty ping, a ping with character data, one parsed from raw bytes, and
 * a reply made from a received ping. Well-formedness caps the payload at 90 bytes.
 */
namespace com.dorbeza.meposconnect.messages
{
    class PingMessage : GAFAMessage
    {
        private const int MAXPINGPAYLOADSIZE = 90;

        public PingMessage()
            : base(GAFAMessage.PING, (byte)0, true, 0)
        {

        }
        public PingMessage(byte[] b)
            : base(b)
        {
        }
        /// <summary>
        /// Makes the reply from the received ping's bytes, clears the command flag and swaps source
        /// and destination, so the reply goes back to the sender.
        /// </summary>
        protected PingMessage(PingMessage cmd)
            : base(cmd.payload)
        {
            this.setCommand(false);
            this.swapSrceDest();
            if (cmd.getActualLength() > GAFAMessage.MESSHEADERSIZE)
            {
                for (int i = GAFAMessage.MESSPAYLOADIX; i < cmd.getActualLength(); i++)
                {
                    cmd.payload[i] = cmd.payload[i]++;
                }
            }

        }
        /// <summary>
        /// Each char is cast to a byte, so only its low 8 bits are kept. The payload length is
        /// c.Length.
        /// </summary>
        protected PingMessage(char[] c)
            : base(GAFAMessage.PING, (byte)0, true, c.Length)
        {
            for (int i = 0; i < c.Length; i++)
            {
                this.payload[GAFAMessage.MESSPAYLOADIX + i] = (byte)c[i];
            }
        }

        /**
         * Check that this message is wellformed
         * 
         * @return true iff the message appears wellformed
         */
        public bool isWellFormed()
        {
            // Any length up to the 90-byte payload limit plus the header passes, including an
            // empty ping.
            bool wellFormed = (base.isWellFormed() &&
                              this.getType() == GAFAMessage.PING &&
                              (this.getActualLength() <= (MAXPINGPAYLOADSIZE + GAFAMessage.MESSHEADERSIZE)));
            return wellFormed;
        }

        /** Returns a string representing the message
         * 
         * @return a string representation of the message
         */
        public string toString()
        {
            return "Ping " + this.messageType() + " (" + base.toString() + " ) ";
        }
    }
}
