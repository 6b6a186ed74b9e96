/*
 * Converts between a PortControlState and a port-control message. Speed is four little-endian
 * payload bytes, byte 8 packs char size, parity and stop size, and byte 9 holds flow control.
 */
using System;
using System.Linq;

namespace com.dorbeza.meposconnect.messages
{
    class SetControlStateMessage : GAFAMessage
    {
        private const int SETCONTROL_PAYLOADSIZE = 14;

        protected SetControlStateMessage(PortControlState pcs)
            : base(GAFAMessage.SETPCONTROL, (byte)0, true, SETCONTROL_PAYLOADSIZE)
        {
            applyControlState(pcs);
        }
        protected SetControlStateMessage(byte[] b)
            : base(b)
        {
        }

        /**
            * Extract the state of the port as a PortControlState from this message
            * 
            * @return the port state as a PortControlState
            */
        public PortControlState extractPortControlState()
        {
            PortControlState pcs;

            // Source channel 5 marks a radio port, with serial_or_radio set to 1. Extracted states
            // are never writeable.
            if (getSourceChannel() == 5)
            {
                pcs = new PortControlState(false, 1);
            }
            else
            {
                pcs = new PortControlState(false, 0);
            }

            int speed = 0;
            // Rebuilds speed from the high byte down. For example, bytes 00 4B 00 00 give 0x4B00,
            // which is 19200.
            for (int i = 3; i >= 0; i--)
            {
                speed <<= 8;
                speed = speed | payload[GAFAMessage.MESSPAYLOADIX + i];
            }
            pcs.setSpeed(speed);

            // For example, 0x53 gives char size 3, then 0x53>>3 is 10, so parity is (10&7)<<3 =
            // 16, then 10>>3 is 1, so stop size is 1<<6 = 64.
            int x = payload[8];

            // Parity and stop size are shifted back into place, as applyControlState expects.
            pcs.charSizeSetting = (x & 0x07);
            x >>= 3;
            pcs.paritySetting = (x & 0x07) << 3;
            x >>= 3;
            pcs.stopSizeSetting = x << 6;

            pcs.flowSetting = payload[9];
            return pcs;
        }

        /**
         * Apply a PortControlState to this message
         * 
         * @param pcs the port state to be applied
         */
        public void applyControlState(PortControlState pcs)
        {
            int speed = pcs.speedSetting;
            for (int i = 0; i < 4; i++)
            {
                payload[GAFAMessage.MESSPAYLOADIX + i] = (byte)(speed & 0xFF);
                speed >>= 8;
            }

            // Plain OR only works while each setting stays inside its bits: char size in 0–2,
            // parity in 3–5, stop size in 6–7. With all three N/A the byte is 255.
            payload[8] = (byte)(pcs.stopSizeSetting | pcs.paritySetting | pcs.charSizeSetting);

            payload[9] = (byte)pcs.flowSetting;
        }

        /**
            * Toggle the Serial Port SMUTE and SMASK bits
            */
        public void toggleSMUTE()
        {
            // The calls alternate: low bits 00 give 0xFD, whose low bits 01 make the next call
            // write 0xFC, and so on.
            if ((payload[SETCONTROL_PAYLOADSIZE] & 0x03) == 0x00)
            {
                payload[SETCONTROL_PAYLOADSIZE] = (byte)0xFD;
            }
            else
            {
                payload[SETCONTROL_PAYLOADSIZE] = (byte)0xFC;
            }
            payload[15] = (byte)0xFF;
        }

        public bool isWellFormed()
        {
            // Requires a total length of exactly 18 bytes.
            return (base.isWellFormed() &&
                    this.getActualLength() == 18 &&
                    this.getType() == GAFAMessage.SETPCONTROL);
        }

        public String toString()
        {
            return "Set port control state " + this.messageType() + " (" + base.toString() + " ) ";
        }
    }
}
