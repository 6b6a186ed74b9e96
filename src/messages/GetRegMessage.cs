using System;
using System.Linq;

namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class extends to GAFAMessage to provide a message specific
	/// context for the get Memory command to access CPU Registers.
	/// </summary>
	class GetRegMessage:GAFAMessage
	{
		private const int GETMEMCMD_MINPAYLOADSIZE = 1;
		private const int GETMEMRSP_MINPAYLOADSIZE = 2;

		/* Constructor: GetRegMessage
		* This constructor is used to build an outgoing command to get a register.
		*/
		protected GetRegMessage():base(GAFAMessage.GETMEMORY, GAFAMessage.RAW, true, GETMEMCMD_MINPAYLOADSIZE)
		{
			// Register 0 by default. Calling setRegister later replaces it.
			setRegister(0);
		}
		/* Constructor: GetRegMessage
		* 
		* This constructor is used to interpret an incoming message response to
		* a get memory command.
		*/
		protected GetRegMessage(byte[] b):base(b)
		{
		}
		/* Method: setRegister
		* This method sets the register to access.
		*/
		public void  setRegister(byte b)
		{
			payload[GAFAMessage.MESSPAYLOADIX] = b;
		}
		
		/* Method: setRegister
		* glue routine to make it easier to call for to get external devices.
		*/
		public void  setRegister(int i)
		{
			// Keeps only the low 8 bits. For example, 257 selects register 1.
			setRegister((byte) i);
		}
		
		/* Method: getRegister
		* This method is used to get the register value from the message.
		*/
		public int getRegister()
		{
			return payload[GAFAMessage.MESSPAYLOADIX];
		}

		/*  Method: isWellFormed
		* 
		*  This method is used to verify that the message is ready to be sen.
		*  Is the length correctly defined.
		*/
		public bool isWellFormed()
		{
			bool wfFlag = base.isWellFormed();
			if (wfFlag)
			{
				// A command needs at least 5 bytes and a response at least 6. Longer ones pass.
				wfFlag = ((isCommand() && (getActualLength() >= GETMEMCMD_MINPAYLOADSIZE + GAFAMessage.MESSPAYLOADIX)) || (!isCommand() && (getActualLength() >= GETMEMRSP_MINPAYLOADSIZE + GAFAMessage.MESSPAYLOADIX)));
				wfFlag = (wfFlag && (getType() == GAFAMessage.GETMEMORY));
			}
			return wfFlag;
		}
		
		/* Method: toString
		* 
		* This method is used to create a readable string representation of what
		* this message does/represents.
		*/
		public string toString()
		{
			return "Get Memory/Register" + messageType() + "(" + base.toString() + ") ";
		}
	}
}
