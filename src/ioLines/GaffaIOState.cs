/*
 * Holds the state of a device's output lines: diagnostic LEDs, a cosmetic LED, a button and a
 * solenoid. Each kind has a value array and a label array that match by index, and each setting
 * field is an index into both arrays.
 */
using System;

namespace com.dorbeza.meposconnect.ioLines
{
    class GaffaIOState
    {
        /// <summary>
        /// Marks a line as not in use. SetIOStateMessage checks for it to clear a line's signal
        /// bits.
        /// </summary>
        public static int NA_NUMBER = 100;

        public static int[] RGAColourVals = { 0, 1, 2, 3, NA_NUMBER };
        public String[] RGAColourStrings = { "Black", "Red", "Green", "Amber", "N/A" };
        /// <summary>
        /// The default index 4 picks NA_NUMBER for all three diagnostic LEDs.
        /// </summary>
        public int[] diagnosticSetting = { 4, 4, 4 };

        public static int[] BRGColourVals = { 0, 2, 1, 4, NA_NUMBER };
        public String[] BRGColourStrings = { "Black", "Blue", "Red", "Green", "N/A" };
        public int cosmeticSetting = 4;

        public static int[] ButtonVals = { 0, 1, NA_NUMBER };
        public String[] ButtonStrings = { "Not Pressed", "Pressed", "N/A" };
        public int buttonSetting = 2;

        public static int[] SolenoidVals = { 0, 1, NA_NUMBER };
        public String[] SolenoidStrings = { "Quiet", "Buzzing", "N/A" };
        public int solenoidSetting = 2;


    }
}
