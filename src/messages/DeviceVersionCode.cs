using System.Linq;

namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class is used to hold firmware revision information and provides
	/// methods to check for firmware version compatibility
	/// </summary>
	public class DeviceVersionCode
	{
		
		/* Constructor: DeviceVersionCode
		* This just sets the values inside.
		*/
		public DeviceVersionCode(int mj, int mi, int inc)
		{
			setVersionCode(mj, mi, inc);
		}
		
		/* Method: setVersionCode
		* 
		* This method is used to set the major, minor, and increment
		* fields of this class.
		*/
		public void  setVersionCode(int mj, int mi, int inc)
		{
			majorCode = mj;
			minorCode = mi;
			incrementCode = inc;
		}
		
		/* Method: isComptibleWith
		* 
		* This method returns a boolean denoting if the version class it was
		* called from is compatible with the class passed in
		*/
		public bool isComptibleWith(DeviceVersionCode vc)
		{
			// Always true, whatever the argument, including null.
			return true;
		}
		
		/* Method: toString
		* 
		*  This method returns a human readable piece of string that tells
		*  about this class.
		*/
		public string toString()
		{
			// For example, 1, 0 and 2 give "1.0.2".
			return majorCode + "." + minorCode + "." + incrementCode;
		}
		private int majorCode;
		private int minorCode;
		private int incrementCode;
	}
}
