/*
 * Builds put-file-start messages whose payload is a file name, and replies made from a received
 * one.
 */
using System;

namespace com.dorbeza.meposconnect.messages
{
    class PutFileMessage : GAFAMessage
    {
        private const int MAXPUTFILEPAYLOADSIZE = 90;

        /// <summary>
        /// The payload length equals fileName.Length. Each char is cast to a byte, so characters
        /// above 255 lose their high bits.
        /// </summary>
        protected PutFileMessage(String fileName)
            : base(GAFAMessage.PUTFILESTART, (byte)0, true, fileName.Length)
        {
            for (int i = 0; i < fileName.Length; i++)
            {
                payload[GAFAMessage.MESSPAYLOADIX + i] = (byte)fileName[i];
            }
        }
        protected PutFileMessage(byte[] b)
            : base(b)
        { }
        /// <summary>
        /// Reuses the received message's bytes, clears the command flag and swaps source and
        /// destination, so the reply addresses the sender.
        /// </summary>
        protected PutFileMessage(PutFileMessage cmd)
            : base(cmd.payload)
        {
            setCommand(false);
            swapSrceDest();
            if (cmd.getActualLength() > GAFAMessage.MESSHEADERSIZE)
            {
                for (int i = GAFAMessage.MESSPAYLOADIX; i < cmd.getActualLength(); i++)
                {
                    cmd.payload[i] = cmd.payload[i]++;
                }
            }
        }
        protected PutFileMessage(char[] c)
            : base(GAFAMessage.PUTFILESTART, (byte)0, true, c.Length)
        {
            for (int i = 0; i < c.Length; i++)
            {
                payload[GAFAMessage.MESSPAYLOADIX + i] = (byte)c[i];
            }
        }

        /// <summary>
        /// Needs the put-file-start type and a length no greater than the header plus 90 payload
        /// bytes.
        /// </summary>
        public bool isWellFormed()
        {
            bool wellFormed = (base.isWellFormed() && getType() == GAFAMessage.PUTFILESTART
                && getActualLength() <= (MAXPUTFILEPAYLOADSIZE + GAFAMessage.MESSHEADERSIZE));
            return wellFormed;
        }

        public string toString()
        {
            return "Put file " + this.messageType() + " (" + base.toString() + " ) ";
        }
    }
}
