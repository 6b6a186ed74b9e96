namespace com.dorbeza.meposconnect.messages
{
    /**
	 * This class encapsulates the function of the IO Line on the box.  For serial ports
	 * This is the modem signals.
	 * This is used for serial port
	 */
    class LineState
    {
        /** Constants
		 * 
		 * This class is used to encapsulate the idea of an i/o line on the box.
		 * We would like this class to apply to serial ports where it would
		 * contain the signals on the serial lines (DSR, CD, etc) and for the
		 * radio mixer ports where we wish to regulate the states of (PTT-IN,
		 * PTT-OUT, etc).
		 * 
		 * All the constants for such a class.
		 */
        private const long serialVersionUID = -5557923714155242358L;
        public const int LINEMASKVALUE = 0;		//Enables or disables the monitoring.
        public const int LINEACTUALVALUE = 1;		//What state has the ios been set to.
        public const int LINEEVENTVALUE = 2;		//Setting a value here causes events.
        /// <summary>
        /// The same numbers have different meanings depending on the function. For example, 1 means
        /// changed, high or monitor.
        /// </summary>
        public const int LINENOTCHANGED = 0;		//Dont care or change it.
        public const int LINECHANGED = 1;		//Do care or change it.
        public const int LINELOW = 0;		//Change the state to low.
        public const int LINEHIGH = 1;		//Change the state to high.
        public const int LINEMONITOR = 1;		//Monitor state on these lines.
        public const int LINENOMONITOR = 0;		//Dont monitor state on these lines.
        public const int LINEREADONLY = 0;		//Read Only
        public const int LINEREADWRITE = 1;		//ReadWrite or Write only.
        public const int LINESERIAL = 0;		//The type of port to which these serial 
        public const int LINERADIOMODEM = 1;		//lines pertain.
        public const int LINEINVALIDVALUE = 2;		//This value is returned by methods if it
        public const int LINENAORUNKNOWN = 3;		//cannot be determined.
        public string lineName;
        public int lineType;
        public bool lineAccessable;
        public int boxFunction;
        public LineState(string n, int rw, int f)
        {
            this.lineName = n;
            boxFunction = f;
            // Only an actual-value line that is read-only is locked. Mask and event lines always
            // stay accessible.
            if (boxFunction == LINEACTUALVALUE && rw == LINEREADONLY)
            {
                setAccessable(false);
            }
            else
            {
                setAccessable(true);
            }
            // The labels are built but not kept. Code 2 is always "invalid".
            string[] boxmeanings = new string[4];
            if (boxFunction == LINEEVENTVALUE)
            {
                boxmeanings[0] = "no change";
                boxmeanings[1] = "changed";
                boxmeanings[2] = "invalid";
                boxmeanings[3] = "N/A";
            }
            if (boxFunction == LINEMASKVALUE)
            {
                boxmeanings[0] = "ignore";
                boxmeanings[1] = "monitor";
                boxmeanings[2] = "invalid";
                boxmeanings[3] = "as is";
            }
            if (boxFunction == LINEACTUALVALUE)
            {
                boxmeanings[0] = "low";
                boxmeanings[1] = "high";
                boxmeanings[2] = "invalid";
                boxmeanings[3] = "as is";
            }
        }

        public void  setAccessable(bool b)
        {
            lineAccessable = b;
        }


    }
}
