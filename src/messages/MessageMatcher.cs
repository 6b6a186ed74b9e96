/*
 * Decides whether a GAFAMessage fits a pattern of address, type, tag and command fields, where a
 * zero field accepts any value. MessageFilter passes a message on only when this matcher accepts
 * it.
 */
namespace com.dorbeza.meposconnect.messages
{
    /**
      * A pattern of a message which a filter should look for
      */
    class MessageMatcher
    {
        /// <summary>
        /// Zero doubles as the wildcard, so no field can be made to require the literal value 0.
        /// </summary>
        public const byte ANY = (byte)0x00;

        protected byte destChan;
        protected byte destNode;
        protected byte srceChan;
        protected byte srceNode;
        protected byte commandType;
        protected byte tagValue;
        protected byte cmdVal;

        protected MessageMatcher(byte destNode, byte destChan, byte srceNode, byte srceChan, byte commandType, byte tagValue, byte cmdVal)
        {
            this.destNode = destNode;
            this.destChan = destChan;
            this.srceNode = srceNode;
            this.srceChan = srceChan;
            this.commandType = commandType;
            this.tagValue = tagValue;
            this.cmdVal = cmdVal;
        }

        /// <summary>
        /// Checks each field in turn and returns false at the first one that is set and differs. A
        /// matcher whose fields are all ANY accepts every message.
        /// </summary>
        public bool matches(GAFAMessage message)
        {
            if (destNode != ANY && destNode != message.getDestNode())
            {
                return false;
            }
            if (destChan != ANY && destChan != message.getDestChannel())
            {
                return false;
            }
            if (srceNode != ANY && srceNode != message.getSourceNode())
            {
                return false;
            }
            if (srceChan != ANY && srceChan != message.getSourceChannel())
            {
                return false;
            }
            if (commandType != ANY && commandType != message.getType())
            {
                return false;
            }
            if (tagValue != ANY && tagValue != message.getTag())
            {
                return false;
            }

            // A command maps to 0, which is also ANY. So cmdVal 1 keeps only non-commands, while
            // cmdVal 0 accepts both kinds.
            byte messageCmdVal = message.isCommand() ? (byte)0x00 : (byte)0x01;

            if (cmdVal != ANY && cmdVal != messageCmdVal)
            {
                return false;
            }

            return true;
        }

    }
}
