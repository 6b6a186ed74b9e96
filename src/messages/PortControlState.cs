/*
 * Holds a serial or radio port's settings as raw encoded values. The encodings are chosen so
 * SetControlStateMessage can OR char size, parity and stop size into a single line byte.
 */
using System;

namespace com.dorbeza.meposconnect.messages
{
    /**
     * An abstraction of the actual port values. It has two extra vales other than normal 
     * in the PortControlMessage in order to aide in dealing with the message.
     */
    class PortControlState
    {
        /// <summary>
        /// The value and label arrays match by index, and the last label in each, "N/A", pairs with
        /// the last value.
        /// </summary>
        private String[] speedStrings = { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200", "error", "N/A" };
        private int[] speedVals = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 5 };

        public int speedSetting= 19200 ;

        private String[] charSizeStrings = { "5char", "6char", "7char", "8char", "error", "N/A" };
        /// <summary>
        /// Char size is stored minus 5, so 8-bit characters are 3. This uses bits 0 to 2 of the
        /// line byte.
        /// </summary>
        private int[] charSizeVals = { 5 - 5, 6 - 5, 7 - 5, 8 - 5, 5, 7 };
        public int charSizeSetting=8-5;

        private String[] stopSizeStrings = { "1stop", "1.5stop", "2stop", "N/A" };
        /// <summary>
        /// Stop size uses bits 6 and 7, and parity uses bits 3 to 5, with even parity as 16.
        /// </summary>
        private int[] stopSizeVals = { 0, 64, 128, 192 };
        public int stopSizeSetting;

        private String[] parityStrings = { "none", "odd", "even", "mark", "space", "error", "N/A" };
        private int[] parityVals = { 0, 8, 16, 24, 32, 40, 56 };
        public int paritySetting = 16;

        private String[] flowControlStrings = { "None", "xon_xoff", "rts_cts", "dtr_dsr", "N/A" };
        private int[] flowControlVals = { 0, 16, 32, 48, 240 };
        public int flowSetting;

        public bool writeable;
        public int serial_or_radio;

        /// <summary>
        /// Marks char size, stop size, parity and flow as N/A (7, 192, 56, 240), overriding the
        /// field defaults. Speed keeps 19200.
        /// </summary>
        public PortControlState(bool w, int t)
        {
            // SetControlStateMessage passes 1 when the message's source channel is 5, and 0
            // otherwise.
            serial_or_radio = t;
            this.charSizeSetting = 7;
            this.stopSizeSetting = 192;
            this.paritySetting = 56;
            this.flowSetting = 240;
            this.writeable = w;
        }

        /// <summary>
        /// The setters store the value unchecked, so callers must pass a value already encoded as
        /// above.
        /// </summary>
        public void setSpeed(int s)
        {
            this.speedSetting = s;
        }

        public void setCharSize(int sz)
        {
            this.charSizeSetting = sz;
        }

        public void setStopSize(int sp)
        {
            this.stopSizeSetting = sp;
        }

        public void setParity(int par)
        {
            this.paritySetting = par;
        }

        public void setFlowControl(int fw)
        {
            this.flowSetting = fw;
        }
    }

}
