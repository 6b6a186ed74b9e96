using System;

namespace com.dorbeza.meposconnect.messages
{
    class SetPortControlMessage : GAFAMessage
    {
        private const int SET_PCONTROL_PAYLOADSIZE = 7;
        private const int STOPBITS_IX = 4;
        private const int STOPBITS_ONE = 0x000;
        private const int STOPBITS_ONEANDHALF = 0x040;
        private const int STOPBITS_TWO = 0x080;
        private const int STOPBITS_NOTSIG = 0x0c0;

        /// <summary>
        /// Only bits 6-7 of sb are kept; bits 4-5 of byte 8 are preserved and the rest of the byte
        /// is cleared.
        /// </summary>
        public void setStopbits(int sb)
        {
            byte b = (byte)(sb & STOPBITS_NOTSIG);
            payload[8] &= 48;
            payload[8] |= b;
            return;
        }
        /** Get the stop bits value (not signficicant..)
     *
     *  @return the stop bit value (not significant..)
     */
        public int getStopbits()
        {
            // Returns the stop bits in place, as 0x00, 0x40, 0x80 or 0xC0.
            return (payload[8]) & 0xc0;
        }

        private String[] stopbitsNames = { "1", "1.5", "2", "n/a" };

        private int[] stopbitsValues = { STOPBITS_ONE, STOPBITS_ONEANDHALF, STOPBITS_TWO, STOPBITS_NOTSIG };

        /// <summary>
        /// Shares type 65 with SetControlStateMessage but is 11 bytes long, so each class's length
        /// check tells them apart.
        /// </summary>
        protected SetPortControlMessage()
            : base(GAFAMessage.SETPCONTROL, (byte)0, true, SET_PCONTROL_PAYLOADSIZE)
        {
            // Set the value of slot 8 (which stop bits) appropriately.
            //
            this.setStopbits(STOPBITS_NOTSIG);
        }
        protected SetPortControlMessage(byte[] b)
            : base(b)
        {
        }

        /**
         * Check that this message is wellformed
         * 
         * @return true iff the message appears wellformed
         */
        public bool isWellFormed()
        {
            return (base.isWellFormed() && this.getActualLength() == (SET_PCONTROL_PAYLOADSIZE + GAFAMessage.MESSHEADERSIZE) &&
                this.getType() == GAFAMessage.SETPCONTROL);
        }

        /** Returns a string representing the message
         * 
         * @return a string representation of the message
         */
        public string toString()
        {
            return "Set port control " + this.messageType() + " (" + base.toString() + " ) ";
        }
    }
}
