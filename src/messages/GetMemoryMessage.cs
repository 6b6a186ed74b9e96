using System;

namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class extends to GAFAMessage to provide a message specific 
	/// context for the get Memory command.
	/// </summary> 
	class GetMemoryMessage:GAFAMessage
	{
		private const int GETMEMCMD_PAYLOADSIZE = 5;

		/* Constructor: GetMemoryMessage
		* 
		* This constructor is used to build an outgoing command to get a block of memory
		*/
		protected GetMemoryMessage(byte a, int w):base(GAFAMessage.GETMEMORY, GAFAMessage.RAW, true, GETMEMCMD_PAYLOADSIZE)
		{
			setArea(a);
			setAddress(w);
		}
		/* Constructor: GetMemoryMessage
		* 
		* This constructor is used to interpret an incoming message response to
		* a get memory command.
		*/
		protected GetMemoryMessage(byte[] b):base(b)
		{
		}
		/* Method: setArea
		* 
		* This method specifies the memory area to access.
		*/
		public void  setArea(byte b)
		{
			payload[GAFAMessage.MESSPAYLOADIX] = b;
		}
		
		/* Method: setAddress
		* 
		* This method is used to put the 32 bit address into the payload of the
		* message.  
		*/
		public void  setAddress(System.Int32 i)
		{
			int ix;

            for (ix = 0; ix < 4; ix++)
			{
				// An arithmetic shift, so a negative address still fills bytes correctly. For
				// example, 0x10203040 is stored as 40 30 20 10.
				payload[GAFAMessage.MESSPAYLOADIX + ix + 1] = (byte) ((i >> (ix * 8)) & 0xff);
			}
		}

        /* Method: getMemoryDump
		* 
		* This method returns a memory dump as a byte array
		*/
        public byte[] getMemoryDump()
        {
            byte[] ret = null;
            if (!isCommand())
			{
                ret = getMessageSpecificContent();
			}
            return ret;
        }
		
		/*  Method: isWellFormed
		* 
		*  This method is used to verify that the message is ready to be sen.
		*  Is the length correctly defined.
		*/
		public bool isWellFormed()
		{
			bool wfFlag = base.isWellFormed();
			wfFlag = wfFlag && (getType() == GAFAMessage.GETMEMORY);
			if (isCommand())
			{
				// A command needs at least 9 bytes: the 4-byte header plus area and address.
				wfFlag = wfFlag && (getActualLength() >= GETMEMCMD_PAYLOADSIZE + GAFAMessage.MESSPAYLOADIX);
			}
			// No constraints on response length
			return wfFlag;
		}
		
		/* Method: toString
		* 
		* This method is used to create a readable string representation of what
		* this message does/represents.
		*/
		public string toString()
		{
			return "Get Memory " + messageType() + "(" + base.toString() + ") ";
		}
	}
}
