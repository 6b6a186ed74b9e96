namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class extends to GAFAMessage to provide a message specific
	/// context for the get serial number command.
	/// </summary>
	class GetSerialMessage:GAFAMessage
	{
		private const int GETSERIALPAYLOADSIZE = 4;
		
		/* Constructor: GetSerialMessage
		* 
		* This constructor is provided so that a complete command type message
		* can be constructed with one function call.  This is the constructor
		* to obtain the serial number of the system.
		*/
		protected GetSerialMessage():this(new DeviceSerialNumber(DeviceSerialNumber.BROADCAST))
		{
		}
		
		/* Constructor: GetSerialMessage
		* 
		* This constructor is provided so that a complete command type message
		* can be constructed with one function call.  This is the constructor
		* to obtain the serial number of the system.
		*/
		public GetSerialMessage(DeviceSerialNumber sn):base(GAFAMessage.GETSERIAL, GAFAMessage.RAW, true, GETSERIALPAYLOADSIZE)
		{
			byte[] snba = sn.toByteArray();
			for (int i = 0; i < GETSERIALPAYLOADSIZE; i++)
			{
				payload[GAFAMessage.MESSPAYLOADIX + i] = snba[i];
			}
		}
		/* Constructor: GetSerialMessage
		* 
		* This constructor is used to interpret an incoming message response to
		* a get serial data request.
		*/
		protected GetSerialMessage(byte[] b):base(b)
		{
		}
		/*  Method: isWellFormed
		* 
		*  This method is used to verify that the message is ready to be sen.
		*  Is the length correctly defined.
		*/
		public bool isWellFormed()
		{
			// Exactly 8 bytes: the header plus 4 serial bytes.
			return base.isWellFormed() && (getActualLength() == 8) && (getType() == GAFAMessage.GETSERIAL);
		}
		/* Method: getSerialValue
		* 
		* This method constructs and returns a device serial number based on the
		* contents of the payload of the reponse message to a get serial number
		* request.
		*/
		public DeviceSerialNumber getSerialValue()
		{
			return new DeviceSerialNumber(payload[GAFAMessage.MESSPAYLOADIX], payload[GAFAMessage.MESSPAYLOADIX + 1], payload[GAFAMessage.MESSPAYLOADIX + 2], payload[GAFAMessage.MESSPAYLOADIX + 3]);
		}
		/* Method: toString
		* 
		* This method is used to create a readable string representation of what
		* this message does/represents.
		*/
		public string toString()
		{
			return "Get Serial " + messageType() + " - " + getSerialValue().ToString() + " (" + base.toString() + " ) ";
		}
	}
}
