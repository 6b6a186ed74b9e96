/*
 * Builds a set-I/O-state message from a GaffaIOState. Two 32-bit payload words hold the lines, one
 * at offset 24 saying which lines are signalled and one at offset 28 with their values. Each
 * setter reads both words, changes one line's bits and writes them back.
 */
using com.dorbeza.meposconnect.ioLines;
using System;

namespace com.dorbeza.meposconnect.messages
{
    class SetIOStateMessage : GAFAMessage
    {
        private const int SET_IOCONTROL_PAYLOADSIZE = 32;

        private const int OUTLINE_SIG = 24;
        private const int OUTLINE_VAL = 28;

        /// <summary>
        /// Field initializers run before this body, so gios already holds the defaults. Those are
        /// all N/A for the diagnostic LEDs and the solenoid.
        /// </summary>
        public SetIOStateMessage()
        : base(GAFAMessage.SETIOSTATE, (byte)0, true, SET_IOCONTROL_PAYLOADSIZE)
        {
            applyCurrentIOState();
        }

        private GaffaIOState gios = new GaffaIOState();

        protected void applyCurrentIOState()
        {
            // Each setting is an index into the static value arrays. An index outside 0–4 throws
            // IndexOutOfRangeException.
            setDiagnosticLEDBitField(0, GaffaIOState.RGAColourVals[gios.diagnosticSetting[0]]);
            setDiagnosticLEDBitField(1, GaffaIOState.RGAColourVals[gios.diagnosticSetting[1]]);
            setDiagnosticLEDBitField(2, GaffaIOState.RGAColourVals[gios.diagnosticSetting[2]]);
            setSolenoidBitField(GaffaIOState.SolenoidVals[gios.solenoidSetting]);
        }
        protected SetIOStateMessage(byte[] b)
            : base(b)
        { }
        /// <summary>
        /// The call to this() first applies the default state. The given state is then applied on
        /// top, and an N/A line only clears its signal bits.
        /// </summary>
        protected SetIOStateMessage(GaffaIOState new_state)
            : this()
        {
            gios = new_state;
            applyCurrentIOState();
        }

        public bool isWellFormed()
        {
            return (base.isWellFormed() && this.getActualLength() == (SET_IOCONTROL_PAYLOADSIZE + GAFAMessage.MESSHEADERSIZE) &&
                this.getType() == GAFAMessage.SETIOSTATE);
        }

        public String toString()
        {
            return "Set port control " + this.messageType() + " (" + base.toString() + " ) ";
        }

        /// <summary>
        /// Each diagnostic LED takes two bits at 2*led_no. For example, LED 1 set to 2 sets signal
        /// bits 0xC, clears value bits 2–3 and ORs in 2&lt;&lt;2 = 8.
        /// </summary>
        public void setDiagnosticLEDBitField(int led_no, int setting)
        {
            long sig_bits = this.get32BitPayloadValue(OUTLINE_SIG);
            long val_bits = this.get32BitPayloadValue(OUTLINE_VAL);

            long mask_out = (~(0x3 << (2 * led_no))) & 0xFFFFFFFFL;
            long mask_sig = (0x3 << (2 * led_no));
            long mask_val = (setting << (2 * led_no));

            // N/A clears the signal bits but leaves the old value bits in place.
            if (setting == GaffaIOState.NA_NUMBER)
            {
                sig_bits &= mask_out;	  // signal do not use this line
            }
            else
            {
                sig_bits |= mask_sig;		  // will use this line
                val_bits &= mask_out;
                val_bits |= mask_val;
            }

            this.put32BitPayloadValue(OUTLINE_SIG, sig_bits);
            this.put32BitPayloadValue(OUTLINE_VAL, val_bits);
        }

        /// <summary>
        /// The two-bit field starts at bit led_no, not 2*led_no. For example, LED 4 set to 2 uses
        /// mask 0x30 and value 0x20.
        /// </summary>
        public void setCosmeticLEDBitField(int led_no, int setting)
        {
            long sig_bits = this.get32BitPayloadValue(OUTLINE_SIG);
            long val_bits = this.get32BitPayloadValue(OUTLINE_VAL);

            long mask_out = ~(0x3 << led_no) & 0xFFFFFFFFL;
            long mask_sig = 0x3 << led_no;
            long mask_val = (setting << led_no);

            if (setting == GaffaIOState.NA_NUMBER)
            {
                sig_bits &= mask_out;	  // signal do not use this line
            }
            else
            {
                sig_bits |= mask_sig;		  // will use this line
                val_bits &= mask_out;
                val_bits |= mask_val;
            }

            this.put32BitPayloadValue(OUTLINE_SIG, sig_bits);
            this.put32BitPayloadValue(OUTLINE_VAL, val_bits);
        }

        /// <summary>
        /// Signals bits 10 and 13 (0x2400) together, and the value is placed from bit 10 upward.
        /// </summary>
        public void setCosmeticLEDRBitField(int setting)
        {
            long sig_bits = this.get32BitPayloadValue(OUTLINE_SIG);
            long val_bits = this.get32BitPayloadValue(OUTLINE_VAL);

            if (setting == GaffaIOState.NA_NUMBER)
            {
                sig_bits &= ~0x2400;   // signal do not use this line
            }
            else
            {
                sig_bits |= 0x2400;	// will use this line
                val_bits &= ~0x2400;
                val_bits |= (setting << 10);
            }

            this.put32BitPayloadValue(OUTLINE_SIG, sig_bits);
            this.put32BitPayloadValue(OUTLINE_VAL, val_bits);
        }

        /// <summary>
        /// The solenoid is bit 12, so setting 1 (Buzzing) sets value bit 0x1000 and 0 clears it.
        /// </summary>
        public void setSolenoidBitField(int setting)
        {
            long sig_bits = this.get32BitPayloadValue(OUTLINE_SIG);
            long val_bits = this.get32BitPayloadValue(OUTLINE_VAL);

            if (setting == GaffaIOState.NA_NUMBER)
            {
                sig_bits &= ~0x1000;   // signal do not use this line
            }
            else
            {
                sig_bits |= 0x1000;	// will use this line
                val_bits &= ~0x1000;
                val_bits |= (setting << 12);
            }

            this.put32BitPayloadValue(OUTLINE_SIG, sig_bits);
            this.put32BitPayloadValue(OUTLINE_VAL, val_bits);
        }
    }
}
