using System;
using System.Linq;

namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class extends to GAFAMessage to provide a message specific
	/// context for the get version command.
	/// </summary>
	class GetVersionMessage:GAFAMessage
	{
		private const int GETVERSIONPAYLOADSIZE = 7;
		
		/* constructor: GetVersionMessage
		* 
		* This constructor is used to build an outgoing command to request
		* the current version of the upstream device.
		*/
		protected GetVersionMessage(long l):base(GAFAMessage.GETVERSION, GAFAMessage.RAW, true, GETVERSIONPAYLOADSIZE)
		{
			setSerialNumber(l);
			// The command sends this library's own protocol version, 1.0.0, after the serial
			// number.
			payload[GAFAMessage.MESSPAYLOADIX + 4] = GAFAMessage.MAJORVERSION;
			payload[GAFAMessage.MESSPAYLOADIX + 5] = GAFAMessage.MINORVERSION;
			payload[GAFAMessage.MESSPAYLOADIX + 6] = GAFAMessage.INCREVERSION;
		}
		
		/* constructor: GetVersionMessage
		* 
		* This constructor is used to build an outgoing command to request
		* the current version of the upstream device.
		*/
		protected GetVersionMessage(DeviceSerialNumber sn):this(sn.longValue())
		{
		}
		/* constructor: GetVersionMessage
		* 
		* This constructor is used to interpret an incoming command, and treat it
		* as the kind of response a command like this would normally get from an
		* upstream device.
		*/
		protected GetVersionMessage(byte[] b):base(b)
		{
		}
		/* Method: setSerialNumber
		* 
		* This method sets the serial number to an outgoing message.
		*/
		public void  setSerialNumber(long s)
		{
			for (int i = 0; i < 4; i++)
			{
				// Only the low 32 bits are sent, least significant byte first.
				payload[GAFAMessage.MESSPAYLOADIX + i] = (byte) (s & 0xff);
				s >>= 8;
			}
		}
		
		/* Method: getSerialValue
		*
		* This method returns the serial number object by decoding it from the
		* message.
		*/
		public DeviceSerialNumber getSerialValue()
		{
			return new DeviceSerialNumber(payload[GAFAMessage.MESSPAYLOADIX], payload[GAFAMessage.MESSPAYLOADIX + 1], payload[GAFAMessage.MESSPAYLOADIX + 2], payload[GAFAMessage.MESSPAYLOADIX + 3]);
		}
		/* Method: getVersion
		* 
		* This method decodes the version information from the incoming message
		* and returns it as a version string.
		*/
		public string getVersionInfo()
		{
			return payload[GAFAMessage.MESSPAYLOADIX + 4] + "." + payload[GAFAMessage.MESSPAYLOADIX + 5] + "." + payload[GAFAMessage.MESSPAYLOADIX + 6];
		}
		
		/* Method: getVersionCode
		* 
		* This method decodes the version information from the incoming message
		* and returns it as a device version code.
		*/
		public DeviceVersionCode getVersionCode()
		{
			// A command gives 0.0.0, because its version bytes describe this library, not the
			// device.
			if (isCommand())
				return new DeviceVersionCode(0, 0, 0);
			else
				return new DeviceVersionCode(payload[GAFAMessage.MESSPAYLOADIX + 4], payload[GAFAMessage.MESSPAYLOADIX + 5], payload[GAFAMessage.MESSPAYLOADIX + 6]);
		}
		
		/*  Method: isWellFormed
		* 
		*  This method is used to verify that the message is ready to be sen.
		*  Is the length correctly defined.
		*/
		public bool isWellFormed()
		{
			// Exactly 11 bytes, for both commands and responses.
			return base.isWellFormed() && (getType() == GAFAMessage.GETVERSION) && (getActualLength() == 11);
		}
		
		/* Method: toString
		* 
		* This method is used to create a readable string representation of what
		* this message does/represents.
		*/
		public string toString()
		{
			return "Get Version " + messageType() + " - " + getSerialValue().ToString() + ", " + getVersionInfo() + " (" + base.toString() + " ) ";
		}
	}
}
