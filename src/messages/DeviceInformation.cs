using System;
using System.Linq;

namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class is used to hold device information of the message specific
	/// type stored in the getInfo of GAFAMessages.  Because of its nature it is
	/// hidden from the outside world.
	/// </summary>
	class DeviceInformation
	{
		private DeviceSerialNumber serialNumber;
		private DeviceVersionCode versionCode;

		/* Constructors
		* 
		* This is an empty constructor to do default initilization of the
		* DeviceSerialNumber, and Version Code information.
		*/
		protected DeviceInformation()
		{
			serialNumber = new DeviceSerialNumber(DeviceSerialNumber.NOT_ALLOCATED);
			// 0.0.0 is the same value GetVersionMessage returns for a command, which carries no
			// version.
			versionCode = new DeviceVersionCode(0, 0, 0);
		}
		
		/* Method: setSerialNumber
		* 
		* This method is used to set the serialNumber of the
		* DeviceInfomration class.
		*/
		public void  setSerialNumber(DeviceSerialNumber sn)
		{
			serialNumber = sn;
		}
		
		/* Method: getSerialNumber
		* 
		* This method is used to get the DeviceSerialNumber of this class.
		*/
		public DeviceSerialNumber getSerialNumber()
		{
			return serialNumber;
		}
		
		/* Method: setVersionCode
		* 
		* This method is used to set the DeviceVersionCode of this class.
		*/
		public void  setVersionCode(DeviceVersionCode vc)
		{
			versionCode = vc;
		}
		
		/* Method: toString
		* 
		* This method is used to create a readable string out of the
		* DeviceInformation object. */
		public string toString()
		{
			// The serial number goes through ToString, which this class does not override. The
			// version goes through its own toString.
			return "Serial number " + serialNumber.ToString() + "\n" + "Protocol version " + versionCode.toString() + "\n";
		}
	}
	}
