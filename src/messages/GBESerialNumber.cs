namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class is used to hold serial number information and provides
	/// a method to determine if a packet is a broadcast packet or not
	/// </summary>
	class GBESerialNumber
	{
		protected long value;

		/* Constructors: GBESerialNumber
		* 
		* This constructor is used to force the serial number to it's default
		* state which is MIN_VALUE.
		*/
		protected GBESerialNumber()
		{
			// Starts at MIN_VALUE, which is 0 here.
			value = MIN_VALUE;
		}
		
		/* Method: byteValue
		* 
		* This returns the char value of the serial number.
		*/
		public byte byteValue()
		{
			// These narrowing casts keep only the low bits. For example, 0x1234 gives byteValue
			// 0x34.
			return (byte) value;
		}
		
		/* Method: shortValue
		* 
		* This method returns a short value of the serial number.
		*/
		public short shortValue()
		{
			return (short) value;
		}
		
		/* Method: intValue
		* 
		* This method returns an int value of the serial number.
		*/
		public int intValue()
		{
			return (int) value;
		}
		
		/* Method: longValue
		* 
		* This returns the long value of the serial number.
		*/
		public long longValue()
		{
			return value;
		}
		
		/* Method: doubleValue
		* 
		* This method returns a double value of the serial number.
		*/
		public double doubleValue()
		{
			return value;
		}
		
		/* Method: floatValue
		* 
		* This method returns a float value of the serial number.
		*/
		public float floatValue()
		{
			return value;
		}
		
		/* hashCode
		*
		* This method returns a hash code of the serial number class.
		*/ 
		public int hashCode()
		{
			// Keeps the low 32 bits. Both 0xffffffff and the long value -1 map to -1.
			return (int) value;
		}
		private static long serialVersionUID = -1729784132239307206L;
		/// <summary>
		/// These are static and not readonly, so an assignment anywhere changes the defaults in
		/// every place that reads them.
		/// </summary>
		public static long MIN_VALUE = 0;
		public static long MAX_VALUE = 0xffffffff;
		private static int NO_OF_CHAR = 10;
	}
}
