using System;
using System.Linq;
using System.Text;

namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class extends to GAFAMessage to provide a message specific
	/// context for the Get System Information, which is prevealent in all 
	/// mepos type devices.
	/// </summary>
	class GetSysInfoMessage:GAFAMessage
	{
		private const int GETSYSRESPPAYLOADSIZE = 72;
		private const int POS_AT_SERIAL_NUMBER = 11;
		private const int POS_AT_FW_DOC_NUMBER = 19;
		private const int POS_AT_FW_ARTICLE_CODE = 23;
		private const int POS_AT_FW_REVISION = 30;
		private const int POS_AT_YEAR_FW = 37;
		private const int POS_AT_MONTH_FW = 38;
		private const int POS_AT_DAY_FW = 39;
		private const int POS_AT_HOUR_FW = 40;
		private const int POS_AT_MINUTE_FW = 41;
		private const int POS_AT_SECOND_FW = 42;
		private const int POS_AT_SUPPLIER_CODE = 43;

		/// <summary> Constructor: GetSysInfoMessage</summary>
		public GetSysInfoMessage():base(GAFAMessage.GETSYSINFO, GAFAMessage.RAW, true, 0)
		{
		}
		
		/* Constructor: GetSysInfoMessage
		* 
		* This constructor is used to interpret a response of the kind that this
		* request would normally generate from the downstream device.
		*/
		public GetSysInfoMessage(byte[] b):base(b)
		{
		}
		
		/*  Method: isWellFormed
		* 
		*  This method is used to verify that the message is ready to be sen.
		*  Is the length correctly defined.
		*/
		public bool isWellFormed()
		{
			bool val = base.isWellFormed();
			if (val)
			{
				// A command is the bare 4-byte header. A response is 76 bytes.
				val = ((isCommand() && (getActualLength() == GAFAMessage.MESSHEADERSIZE)) || ((!isCommand() && (getActualLength() == GETSYSRESPPAYLOADSIZE + GAFAMessage.MESSHEADERSIZE))));
				val = (val && (getType() == GAFAMessage.GETSYSINFO));
			}
			return val;
		}

        public string getProductCode()
        {
            if (isCommand())
            {
                return "No product code (message is a command)";
            }
            else
            {
                // These substrings index the hex text "XX-XX-..." from BitConverter, where each
                // byte takes three characters. They are not byte offsets. Substring(3, 8) holds
                // bytes 1 to 3.
                return BitConverter.ToString(payload).Substring(3, 8);
            }
        }

        public string getLastStart()
        {
            if (isCommand())
            {
                return "No product code (message is a command)";
            }
            else
            {
                return BitConverter.ToString(payload).Substring(18, 24);
            }
        }

        public bool getRoutineBoolean()
        {
            // Index 14 is read even for a command, so on a 4-byte command payload it throws.
            if (payload[14] == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public string getRoutineString()
        {
            if (getRoutineBoolean())
            {
                return "IS";
            }
            else
            {
                return "is NOT";
            }
        }

        private string getConnectionDescription(byte b)
        {
            // 0 means unknown, 1 means provided, 2 means inadequate, and anything else cannot be
            // determined.
            if (b == 0)
            {
                return "is UNKNOWN";
            }
            else if (b == 1)
            {
                return "IS being provided";
            }
            else if (b == 2)
            {
                return "is NOT being provided at acceptable level (if any)";
            }
            else
            {
                return "cannot be determined";
            }
        }

        public string getUSBConString()
        {
            return getConnectionDescription(payload[26]);
        }

        public string getBatConString()
        {
            return getConnectionDescription(payload[29]);
        }

        public string getExtConString()
        {
            return getConnectionDescription(payload[32]);
        }

		/* Method: toString
		* 
		* This method is used to create a readable string representation of what
		* this message does/represents.
		*/
        public string toString()
        {
            return "Get SysInfo " + messageType() + " (" + base.toString() + " ) ";
        }

        public string getSerialNumber()
        {
            if (isCommand())
            {
                return "No product code (message is a command)";
            }
            else
            {
                // Copies four bytes from offset 11 and reads them little-endian as an unsigned int.
                System.IO.MemoryStream bytestream = new System.IO.MemoryStream(payload.Length);
                bytestream.Write(payload, POS_AT_SERIAL_NUMBER, 4);

                return getSupplierCode() + "-" + BitConverter.ToUInt32(bytestream.ToArray(), 0);
            }
        }

        private string getSupplierCode()
        {
            if (isCommand())
            {
                return "No product code (message is a command)";
            }
            else
            {
                System.IO.MemoryStream bytestream = new System.IO.MemoryStream(payload.Length);
                bytestream.Write(payload, POS_AT_SUPPLIER_CODE, 4);

                return BitConverter.ToUInt32(bytestream.ToArray(), 0).ToString();
            }
        }

        public string getFwDocNumber()
        {
            if (isCommand())
            {
                return "No product code (message is a command)";
            }
            // These offsets are byte positions in the payload.
            return Encoding.UTF8.GetString(payload, POS_AT_FW_DOC_NUMBER, 4);
        }

        public string getFwArticleCode()
        {
            if (isCommand())
            {
                return "No product code (message is a command)";
            }
            return Encoding.UTF8.GetString(payload, POS_AT_FW_ARTICLE_CODE, 7);
        }

        public string getFwRevision()
        {
            if (isCommand())
            {
                return "No product code (message is a command)";
            }
            return Encoding.UTF8.GetString(payload, POS_AT_FW_REVISION, 7);
        }

        public string getFwDateAndTime()
        {
            if (isCommand())
            {
                return "No product code (message is a command)";
            }
            // The year is stored as an offset from 2000. A month or day of 0, or any out-of-range
            // field, makes the DateTime constructor throw.
            int year = 2000 + payload[POS_AT_YEAR_FW];
            System.DateTime then = new System.DateTime(year, payload[POS_AT_MONTH_FW], payload[POS_AT_DAY_FW], payload[POS_AT_HOUR_FW], payload[POS_AT_MINUTE_FW], payload[POS_AT_SECOND_FW]);
            return then.ToString("MMM dd, yyyy HH:mm:ss");
        }
	}
}
