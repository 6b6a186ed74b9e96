using System.Linq;

namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This is the message class.  This is the first level
	/// of decodeing for the incoming messages.
	/// </summary>
	class BoredMessage:GAFAMessage
	{
		/* Constructor: BoredMessage
		* 
		* This constructor is used to interpret an incoming message.
		* 
		* Note: the constructor is hidden from the users of this class. All
		* instances are generally generated in the communications port.
		*/ 
		protected BoredMessage(byte[] b):base(b)
		{
		}
		
		/*  Method: toString
		* 
		*  This method is used to create a readable string representation of what
		*  this message does/represents.
		*/
		public string toString()
		{
			// Calls toString on the base class. GAFAMessage shown here defines none, so that part
			// comes from ByteLump.
			return "Reader Bored " + messageType() + " (" + base.toString() + " ) ";
		}
		private static byte BOREDPAYLOADSIZE;

	}
}
