using System.Linq;

namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class is used to hold serial number information and provides
	/// a method to determine if a packet is a broadcast packet or not
	/// </summary>
	class DeviceSerialNumber:GBESerialNumber
	{   /* Constructor: DeviceSerialNumber
		* This init's the serial number.
		*/
		public DeviceSerialNumber(long l):base()
		{
			// No range check is made here, but toByteArray keeps only the low 32 bits.
			value = l;
		}
		
		/* Constructor: DeviceSerialNumber
		* This init's the serial number with a string.
		*/
		protected DeviceSerialNumber(string s):base()
		{
		}
		
		/* Constructor: DeviceSerialNumber
		* This init's the serial number with 4 bytes
		*/
		public DeviceSerialNumber(byte b1, byte b2, byte b3, byte b4):base()
		{
			// Little-endian: b1 is the lowest byte. For example, (0x01,0x02,0x03,0x04) gives
			// 0x04030201.
			value = b1 | ((long) b2 << 8) | ((long) b3 << 16) | ((long) b4 << 24);
		}
		/* Method: toByteArray
		* 
		* This method is used to create a byte buffer from the data held internally in
		* the serial number class.
		*/
		public byte[] toByteArray()
		{
			byte[] ret = new byte[4];
			long tempLong = longValue();
			for (int i = 0; i < 4; i++)
			{
				ret[i] = (byte) ((tempLong) & 0xff);
				tempLong >>= 8;
			}
			return ret;
		}
		private static long serialVersionUID = 5307273892502890593L;
		/// <summary>
		/// These fields are static and not readonly, so any assignment to them changes the value
		/// for all later uses.
		/// </summary>
		public static long NOT_ALLOCATED = MIN_VALUE;
		public static long BROADCAST = MAX_VALUE;
	}
	}
