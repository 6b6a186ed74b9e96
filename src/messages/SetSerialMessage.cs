/*
 * Builds a set-serial message whose payload wraps a DeviceSerialNumber in fixed bytes, and reads
 * that serial number back from a received one.
 */
using System;
using System.Linq;

namespace com.dorbeza.meposconnect.messages
{
    class SetSerialMessage : GAFAMessage
    {
        private const int SETSERIALPAYLOADSIZE = 31;

        protected SetSerialMessage(DeviceSerialNumber sn)
            : base(GAFAMessage.SETSERIAL, (byte)0, true, SETSERIALPAYLOADSIZE)
        {
            // toByteArray must return at least four bytes, and only the first four are used.
            byte[] x = sn.toByteArray();
            // Writes seven fixed characters at indexes 4 to 10, just before the serial bytes.
            payload[4] = (byte)'C';
            payload[5] = (byte)'L';
            payload[6] = (byte)'A';
            payload[7] = (byte)'0';
            payload[8] = (byte)'0';
            payload[9] = (byte)'0';
            payload[10] = (byte)'9';
            for (int i = 0; i < 4; i++)
            {
                // The serial bytes go at indexes 11 to 14, the same places getSerialValue reads
                // from.
                payload[4 + i + 7] = x[i];
            }
            // SETSERIALPAYLOADSIZE - 16 is 15, so these sixteen fixed bytes fill indexes 15 to 30.
            payload[SETSERIALPAYLOADSIZE - 16 + 0] = (byte)0x13;
            payload[SETSERIALPAYLOADSIZE - 16 + 1] = (byte)0x00;
            payload[SETSERIALPAYLOADSIZE - 16 + 2] = (byte)0x00;
            payload[SETSERIALPAYLOADSIZE - 16 + 3] = (byte)0x00;
            payload[SETSERIALPAYLOADSIZE - 16 + 4] = (byte)0x11;
            payload[SETSERIALPAYLOADSIZE - 16 + 5] = (byte)0x00;
            payload[SETSERIALPAYLOADSIZE - 16 + 6] = (byte)0x00;
            payload[SETSERIALPAYLOADSIZE - 16 + 7] = (byte)0x00;
            payload[SETSERIALPAYLOADSIZE - 16 + 8] = (byte)0x1B;
            payload[SETSERIALPAYLOADSIZE - 16 + 9] = (byte)0x00;
            payload[SETSERIALPAYLOADSIZE - 16 + 10] = (byte)0x00;
            payload[SETSERIALPAYLOADSIZE - 16 + 11] = (byte)0x00;
            payload[SETSERIALPAYLOADSIZE - 16 + 12] = (byte)0x72;
            payload[SETSERIALPAYLOADSIZE - 16 + 13] = (byte)0xF5;
            payload[SETSERIALPAYLOADSIZE - 16 + 14] = (byte)0x0C;
            payload[SETSERIALPAYLOADSIZE - 16 + 15] = (byte)0x34;

            // These four fixed bytes sit at indexes 31 to 34, directly after the sixteen-byte
            // block.
            payload[SETSERIALPAYLOADSIZE + 0] = (byte)'L';
            payload[SETSERIALPAYLOADSIZE + 1] = (byte)0x09;
            payload[SETSERIALPAYLOADSIZE + 2] = (byte)0xBC;
            payload[SETSERIALPAYLOADSIZE + 3] = (byte)'Z';
        }
        protected SetSerialMessage(byte[] b)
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
            // Requires the header plus exactly 31 payload bytes.
            return (base.isWellFormed() && this.getActualLength() == (SETSERIALPAYLOADSIZE + GAFAMessage.MESSHEADERSIZE) &&
                this.getType() == GAFAMessage.SETSERIAL);
        }

        /**
            * Return the serial number from this message
            * 
            * @return the DeviceSerialNumber from the message
            */
        public DeviceSerialNumber getSerialValue()
        {
            // The serial bytes follow the 7 fixed characters, at payload 11..14.
            return new DeviceSerialNumber(this.payload[11], this.payload[12], this.payload[13], this.payload[14]);
        }

        /// <summary>
        /// Builds the text from the serial bytes currently at indexes 11 to 14.
        /// </summary>
        public String toString()
        {
            return "Set Serial " + this.messageType() + " - " + this.getSerialValue().ToString() + " (" + base.toString() + " ) ";
        }
    }
}
