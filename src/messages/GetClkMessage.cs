using System;
using System.Linq;

namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class extends to GAFAMessage to provide a message specific
	/// context for the Get Clock request command.
	/// </summary>
	class GetClkMessage:GAFAMessage
	{
		private const int GETCLOCKCMDPAYLOADSIZE = 0;
		private const int GETCLOCKRSPPAYLOADSIZE = 14;

		/* Constructor: GetClkMessage
		* 
		* This constructor is used to build an outgoing command to get the
		* clock data from the box.
		*/
		protected GetClkMessage():base(GAFAMessage.GETCLOCK, GAFAMessage.RAW, true, GETCLOCKCMDPAYLOADSIZE)
		{
		}
		/* Constructor: GetClkMessage
		* 
		* This constructor is used to interpret and incoming response message for
		* the clock.
		*/
		protected GetClkMessage(byte[] b):base(b)
		{
		}
		
		/* Method: getRTClock
		* 
		* This method returns the current local date and time as a string.
		*/
		public string getRTClock()
		{
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}
		
		/* Method: getRefClock
		* 
		* This method returns the reference clock from the message.  This clock
		* is meant to show the number of seconds since January 1, 2001 12:00:00 AM GMT
		* (which we will call Clock Time).
		*/
		public int getRefClock()
		{
			// Reads bytes 10..13 little-endian into a signed int, so values of 2^31 or more come
			// out negative.
			return (((((0 | payload[13]) << 8) | payload[12]) << 8) | payload[11]) << 8 | payload[10];
		}
		
		/* Method: getSysTick
		* 
		* This method returns the ticks this system has run for since it was last
		* started.
		*/
		public int getSysTick()
		{
			// Needs a payload of at least 18 bytes. That is the response length isWellFormed
			// accepts.
			return (((((0 | payload[17]) << 8) | payload[16]) << 8) | payload[15]) << 8 | payload[14];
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
				// A command must be exactly the 4-byte header. A response must be 18 bytes: the
				// header plus 14 bytes of content.
				val = ((isCommand() && (getActualLength() == GAFAMessage.MESSHEADERSIZE)) || ((!isCommand() && (getActualLength() == 18))));
				val = (val && (getType() == GAFAMessage.GETCLOCK));
			}
			return val;
		}
		
		/* Method: toString
		* 
		* This method is used to create a readable string representation of what
		* this message does/represents.
		*/
		public string toString()
		{
			return "Get Ref Clock" + messageType() + "(" + base.toString() + ") ";
		}
	}
}
