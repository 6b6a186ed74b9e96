namespace com.dorbeza.meposconnect.messages
{
    /// <summary>
    /// Message of type 97 with an empty payload, so a well-formed one is exactly the 4-byte header.
    /// </summary>
    class NotSupportedCommand : GAFAMessage
    {
        private const int NSPAYLOADSIZE = 0;

        protected NotSupportedCommand()
            : base(GAFAMessage.NOTSUPPORTED, (byte)0x01,
                   true, NSPAYLOADSIZE)
        {
        }

        /**
        * Check that this message is wellformed
        *
        * @return true iff the message appears wellformed
        */
        public bool isWellFormed()
        {
            // Check the length of the message.
            //
            bool wellFormed = (base.isWellFormed() &&
                              this.getActualLength() == GAFAMessage.MESSHEADERSIZE &&
                              this.getType() == GAFAMessage.NOTSUPPORTED);
            // Only true when the frame holds the bare 4-byte header and the type is 97.
            return wellFormed;
        }

        /** Returns a string representing the message
         *
         * @return a string representation of the message
         */
        public string toString()
        {
            return "Unsupported " + messageType() + " (" + base.toString() + " ) ";
        }
    }
}
