/*
 * Builds reset messages with an optional payload, lets single payload bytes be changed, and
 * reports an operating mode taken from the first payload byte.
 */
namespace com.dorbeza.meposconnect.messages
{
    class ResetMessage : GAFAMessage
    {
        private const int RESETMAXPAYLOADSIZE = 1;

        /// <summary>
        /// Every payload byte starts as 0xFF until setByteValue changes it.
        /// </summary>
        public ResetMessage(int size)
            : base(GAFAMessage.RESET, (byte)0, true, size)
        {
            for (int i = 0; i < size; i++)
            {
                payload[GAFAMessage.MESSPAYLOADIX + i] = (byte)0xFF;
            }
        }

        /// <summary>
        /// The index counts from the payload start, not the message start. The value is cut to its
        /// low 8 bits.
        /// </summary>
        public void setByteValue(int index, int value)
        {
            payload[GAFAMessage.MESSPAYLOADIX + index] = (byte)value;
        }

        protected ResetMessage()
            : base(GAFAMessage.RESET, (byte)0, true, 0)
        { }
        protected ResetMessage(byte[] b)
            : base(b)
        { }

        /// <summary>
        /// Reads a mode only when the whole message is exactly 5 bytes long, and returns the first
        /// payload byte as a decimal string.
        /// </summary>
        public string getOpMode()
        {
            if (this.getActualLength() == 5)
            {
                int mode = this.payload[GAFAMessage.MESSPAYLOADIX];
                return mode.ToString();
            }
            else
            {
                return "unknown mode";
            }
        }

        /// <summary>
        /// Allows at most one payload byte.
        /// </summary>
        public bool isWellFormed()
        {
            bool wellFormed = (base.isWellFormed() &&
                              getType() == GAFAMessage.RESET &&
                              getActualLength() <= (RESETMAXPAYLOADSIZE + GAFAMessage.MESSHEADERSIZE));
            return wellFormed;
        }

        public string toString()
        {
            return "Reset " + this.messageType() + " - " +
                this.getOpMode() + ",  (" + base.toString() + " ) ";
        }
    }

}
