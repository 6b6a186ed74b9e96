using System.Linq;

namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class provides the server side an interface to the gpio class of
	/// the download managers and web based apps.  This class works in such a
	/// way that two instances of this class can be created a sent back and forth
	/// to provide an edit window where the user can change the states of an i/o
	/// device.
	/// </summary>
	class LineSet
	{
		private const long serialVersionUID = 8363270474846826296L;
		/// <summary> Constants
		/// 
		/// This class has two basic views it can display.  One view is of a
		/// line set to send to the device, where the user has the option of
		/// setting particular lines, and the other view is of a line
		/// set received from a device.
		/// </summary>
        public const int LINESETVIEWTOSEND = 1;
		public const int LINESETVIEWRECEIVED = 0;

		/// <summary> Objects
		/// 
		/// Operational variables
		/// 
		/// </summary>
		public LineState[] allSerialLines = new LineState[0];
        public LineState[] allRadioLines = new LineState[0];

        public int lineSetType;
		public int lineSetFunction;
		public int lineSetView;

		public int[] serialBits = new int[2];
        public int[] radioBits = new int[2];
        
		/// <summary> Constructor: LineSet
		/// 
		/// This class takes in the line set view, and the line set function for
		/// both serial lines and radio modem lines.
		/// </summary>
		/// <param name="f">i/o function
		/// </param>
		/// <param name="t">i/o type
		/// </param>
		/// <param name="v">i/o view
		/// 
		/// </param>
		protected LineSet(int f, int t, int v)
		{
			int i;
			for (i = 0; i < 2; i++)
			{
				// 255 sets all four 2-bit fields of each int to 3, the N/A or "as is" code.
				// Only bits 0..7 are used.
				serialBits[i] = 255;
                radioBits[i] = 255;
			}

			lineSetType = t;
			lineSetFunction = f;
			lineSetView = v;

			string s;
			if (lineSetType == LineState.LINESERIAL)
			{
				s = "Serial ";
			}
			else
			{
				s = "Radio Modem ";
			}
			s += "Port ";
			// The label s is built but not stored anywhere.
			if (lineSetFunction == LineState.LINEMASKVALUE) s += "Mask";
			if (lineSetFunction == LineState.LINEEVENTVALUE) s += "Events";
			if (lineSetFunction == LineState.LINEACTUALVALUE) s += "States";

			// Lines with LINECHANGED are writable: RTS and DTR for serial, and the output and
			// mute/select lines for radio.
			if (lineSetType != LineState.LINERADIOMODEM)
			{
				allSerialLines = new LineState[8];
				allSerialLines[0] = new LineState("CD", LineState.LINENOTCHANGED, f);
				allSerialLines[1] = new LineState("RI", LineState.LINENOTCHANGED, f);
				allSerialLines[2] = new LineState("DSR", LineState.LINENOTCHANGED, f);
				allSerialLines[3] = new LineState("CTS", LineState.LINENOTCHANGED, f);
				allSerialLines[4] = new LineState("RTS", LineState.LINECHANGED, f);
				allSerialLines[5] = new LineState("DTR", LineState.LINECHANGED, f);
				allSerialLines[6] = new LineState("---", LineState.LINENOTCHANGED, f);
				allSerialLines[7] = new LineState("TxE", LineState.LINENOTCHANGED, f);
			}

			// A type other than 0 or 1 fills both sets.
			if (lineSetType != LineState.LINESERIAL)
			{
				allRadioLines = new LineState[8];
				allRadioLines[0] = new LineState("PTTOUT", LineState.LINECHANGED, f);
				allRadioLines[1] = new LineState("PTTIN", LineState.LINENOTCHANGED, f);
				allRadioLines[2] = new LineState("MMUTE", LineState.LINECHANGED, f);
				allRadioLines[3] = new LineState("SMUTE", LineState.LINECHANGED, f);
				allRadioLines[4] = new LineState("FSEL1", LineState.LINECHANGED, f);
				allRadioLines[5] = new LineState("FSEL2", LineState.LINECHANGED, f);
				allRadioLines[6] = new LineState("VRADIO", LineState.LINENOTCHANGED, f);
				allRadioLines[7] = new LineState("RXE", LineState.LINENOTCHANGED, f);
			}

			// A received view is read-only, so every line is made inaccessible, whatever was set
			// above.
			if (lineSetView == LINESETVIEWRECEIVED)
			{
				disableAllLines(allSerialLines);
				disableAllLines(allRadioLines);
			}
			
			repackBitSets();
		}

		/// <summary> Method: disableAllLines</summary>
		private void  disableAllLines(LineState[] l)
		{
			// Returns early on an empty set, which is the state when that port type was not built.
			if (l.Length == 0)
				return ;
			for (int i = 0; i < l.Length; i++)
			{
				l[i].setAccessable(false);
			}
		}

		/// <summary> Method: repackBitSets
		/// 
		/// This method walks over the lines of both line sets.
		/// </summary>
		public void  repackBitSets()
		{
			// Walks both sets without changing any state.
			int i;
			
			if (allSerialLines.Length != 0)
			{
				i = 0;
				while (i < allSerialLines.Length)
				{
					i++;
				}
			}
			
			if (allRadioLines.Length != 0)
			{
				i = 0;
				while (i < allRadioLines.Length)
				{
					i++;
				}
			}
		}

		/// <summary> Method: setLineBitSet
		/// This method is used to set the two line bitsets at once.
		/// </summary>
        public void setLineBitSet(int[] b)
        {
            // Needs at least two elements. The values are taken as given, with no masking.
            serialBits[0] = b[0];
            serialBits[1] = b[1];
            refreshGUI();
        }

        /// <summary> Method: setRadioLineBitSet
        /// This method is used to set the two radio line bitsets at once.
        /// </summary>
        public void setRadioBitSet(int[] b)
        {
            radioBits[0] = b[0];
            radioBits[1] = b[1];
            refreshGUI();
        }

        /// <summary> Method: extract2BitVal
        /// This method extracts a 2 bit value out of an integer from an index
        /// relative to 0 on the left MSB side.
        /// </summary>
        private int extract2bitVal(int[] b, int i)
        {
            // i counts bits from the MSB of an 8-bit group, and 8 bits are 4 lines per int. For
            // example, i = 10 uses b[1] shifted right by 4.
            int j = i / 8;
            i -= j * 8;
            int shift = 6 - i;
            int temp = b[j];
            temp >>= shift;
            temp &= 3;
            return temp;
        }

        /// <summary> Method: set2BitVal
        /// This method is used to set a new 2bit value into an int starting
        /// left index at i + 0 bits with left being the MSB.
        /// </summary>
        private void set2bitVal(int[] b, int i, int v)
        {
            int j;
            int shift;
            int temp;
            // Replaces the 2 bits by subtracting the old value and adding the new one. The result
            // is cast to byte, so any bits above 7 in b[j] are cleared.
            int oldValue = extract2bitVal(b, i);
            j = i / 8;
            i -= j * 8;
            shift = 6 - i;
            temp = b[j];
            oldValue <<= shift; // shift bits relative to the bit number 
            temp -= oldValue; // clear out the bits that need to be changed
            v <<= shift; // shift the new value into the right position
            // v is cast to byte after the shift, so v must be 0..3 or neighbouring fields change.
            temp += (byte)v; // add in the new set of bits
            b[j] = (byte)temp;
        }

        /// <summary> Method: refreshGUI</summary>
        public void refreshGUI()
        {
            int i = 0;

            // Line i uses bit offset 2i. Lines 4..7 therefore read b[1], and a set can hold at
            // most 8 lines before indexing past the two ints.
            while (i < allSerialLines.Length)
            {
                extract2bitVal(serialBits, i * 2);
                i++;
            }
            i = 0;
            while (i < allRadioLines.Length)
            {
                extract2bitVal(radioBits, i * 2);
                i++;
            }
        }
    }
}
