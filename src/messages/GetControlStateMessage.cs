namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class extends to GAFAMessage to provide a message specific
	/// context for the Control State of an Asyc Port.  This message is
	/// intended to ask and answer.
	/// </summary>
	class GetControlStateMessage:GAFAMessage
	{
		public const int GETCONTROL_PAYLOADSIZE = 18;

		/* Constructor: GetControlStateMessage
		* 
		* This constructor is used to build an outgoing command to set the 
		* control state of the communications port to a particular set of
		* settings.
		*/
		protected GetControlStateMessage(PortControlState pcs):base(GAFAMessage.GETPCONTROL, GAFAMessage.RAW, true, GETCONTROL_PAYLOADSIZE)
		{
			applyControlState(pcs);
		}
		/* Constructor: GetControlStateMessage
		* 
		* This constructor is used to interpret and incoming response message for
		* the port control state.
		*/
		protected GetControlStateMessage(byte[] b):base(b)
		{
		}
		/* Constructor: GetControlStateMessage
		* 
		* This constructor is used to build an outgoing command to set the
		* setting this message to a particular state.
		*/
		public GetControlStateMessage():base(GAFAMessage.GETPCONTROL, GAFAMessage.RAW, true, GETCONTROL_PAYLOADSIZE)
		{
		}
		
		/* Method: extractPortControlState
		* 
		* attempts to extract the port control state
		* for upper layer use.
		*/
		public PortControlState extractPortControlState()
		{
			PortControlState ret;
			// Source channel 5 maps to port 1. Every other channel maps to port 0.
			if (getSourceChannel() == 5)
				ret = new PortControlState(false, 1);
			else  
				ret = new PortControlState(false, 0); // Serial 0
			
			// Starts from byte 7 and shifts in 6, 5 and 4, so bytes 4..7 are read little-endian.
			// For example, 00 C2 01 00 gives 115200.
			int speed = 0xff & payload[7];
			for (int i = 2; i >= 0; i--)
			{
				speed <<= 8;
				speed |= (0xff & payload[GAFAMessage.MESSPAYLOADIX + i]);
			}
			ret.setSpeed(speed);
			byte temp = payload[8];
			// Parity keeps bits 3 to 5 in place, so parity code 1 reads as 8, and stop size reads as
			// a multiple of 64, as PortControlState keeps them.
			ret.setCharSize(temp & 0x7);
			ret.setParity(temp & (0x7<< 3));
			ret.setStopSize(temp & (0x3 << 6));
			
			ret.setFlowControl(payload[9]);
			
			// These values are overwritten and never used. Reading up to byte 21 needs a 22-byte
			// payload.
			int[] pa = new int[2];
			pa[0] = (0xff & payload[10]);
			pa[1] = (0xff & payload[11]);
			
			pa[0] = (0xff & payload[12]);
			pa[1] = (0xff & payload[13]);
			
			pa[0] = (0xff & payload[14]);
			pa[1] = (0xff & payload[15]);
			
			pa[0] = (0xff & payload[16]);
			pa[1] = (0xff & payload[17]);
			
			pa[0] = (0xff & payload[18]);
			pa[1] = (0xff & payload[19]);
			
			pa[0] = (0xff & payload[20]);
			pa[1] = (0xff & payload[21]);
			
			return ret;
		}
		
		/* Method: applyControlState
		* 
		* This method applies the given control state to the message
		*/
		public void applyControlState(PortControlState pcs)
		{
			int speed = pcs.speedSetting;
			for (int i = 0; i < 4; i++)
			{
				payload[GAFAMessage.MESSPAYLOADIX + i] = (byte) (speed & 0xff);
				speed >>= 8;
			}
			
			// Packs stop size into bits 6..7, parity into bits 3..5 and character size into bits
			// 0..2. Stop size and parity come already shifted into place, as PortControlState
			// keeps them and extractPortControlState reads them.
			byte temp = (byte) (pcs.stopSizeSetting >> 6);
			temp <<= 3;
			temp |= ((byte) (pcs.paritySetting >> 3));
			temp <<= 3;
			temp |= ((byte) pcs.charSizeSetting);
			payload[8] = temp;
			payload[9] = (byte) pcs.flowSetting;
		}
		
		/*  Method: isWellFormed
		* 
		*  This method is used to verify that the message is ready to be sen.
		*  Is the length correctly defined.
		*/
		public bool isWellFormed()
		{
			bool val = base.isWellFormed();
			// Requires 22 bytes and the GETPCONTROL type.
			val = (val && (getActualLength() == 22));
			val = (val && (getType() == GAFAMessage.GETPCONTROL));
			return val;
		}
		
		/* Method: toString
		* 
		* This method is used to create a readable string representation of what
		* this message does/represents.
		*/
		public string toString()
		{
			return "Get port control state " + messageType() + " (" + base.toString() + " ) ";
		}
	}
}
