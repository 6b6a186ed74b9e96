/*
 * Sends LED commands to the hub. Each public method builds a SetIOStateMessage for the IO
 * buttons/LEDs channel on the brain unit and encodes it with one shared LinkEncoder (CRC on,
 * 12-bit length). It then awaits the connection manager's write with the first encoded lump. Both
 * methods return true once the write completes, whatever it reports, and only setCosmeticLedCol
 * checks the connection status first.
 */
using com.dorbeza.meposconnect.byteLumpFramework;
using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.message;
using com.dorbeza.meposconnect.messages;
using System;
using System.Threading.Tasks;

namespace com.dorbeza.meposconnect
{
    public class MePOSLedController
    {
        /// <summary>
        /// Supplied by the caller; every message goes out through its write.
        /// </summary>
        private AbstractConnectionManager mPort;

        private LinkEncoder linkEncoder;

        public MePOSLedController(AbstractConnectionManager mPort)
        {
            this.mPort = mPort;
			linkEncoder = new LinkEncoder();
			linkEncoder.setCRCEnable(true);
		    linkEncoder.setLengthSize(LinkEncoder.LENGTH_12BIT);
		}
		
        /// <summary>
        /// No connection check here, unlike setCosmeticLedCol; position and color go to
        /// setDiagnosticLEDBitField unchecked, and MePOSDiagnosticLEDS holds named positions. This
        /// method sets source node 1, which setCosmeticLedCol leaves unset.
        /// </summary>
        public async Task<bool> setDiagnosticLed(int position, int color) {
		    SetIOStateMessage setIOStateMessage = new SetIOStateMessage();
			setIOStateMessage.setDestChannel(MessageBuilder.CHANNEL_IO_BUTTONS_LEDS);
		    setIOStateMessage.setDestNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT);
			setIOStateMessage.setSourceNode(1);
		    setIOStateMessage.setTag(0);		
		    setIOStateMessage.setDiagnosticLEDBitField(position, color);
			
		    ByteLump[] result = linkEncoder.processByteLump(setIOStateMessage, 0);

			await mPort.write(result[0].payload, false);
		    return true;
		}

		public async Task<bool> setCosmeticLedCol(int colour) {
		    if (mPort.getConnectionStatus() == Constants.Status.STATUS_NOT_CONNECTED)
			    return false;

			SetIOStateMessage setIOStateMessage = new SetIOStateMessage();
			// The three low bits of colour map to cosmetic positions: bit 0 to 9, bit 1 to 8, bit
			// 2 to 10. For example 5 (binary 101) turns on 9 and 10 and leaves 8 off. Values
			// outside 0 to 7 match no case, so no cosmetic bit is set here, yet the message is
			// still sent.
			switch (colour)
			{
				case 0:
					setIOStateMessage.setCosmeticLEDBitField(8, 0);
					setIOStateMessage.setCosmeticLEDBitField(9, 0);
					setIOStateMessage.setCosmeticLEDBitField(10, 0);
					break;
				case 1:
					setIOStateMessage.setCosmeticLEDBitField(8, 0);
					setIOStateMessage.setCosmeticLEDBitField(9, 1);
					setIOStateMessage.setCosmeticLEDBitField(10, 0);
					break;
				case 2:
					setIOStateMessage.setCosmeticLEDBitField(8, 1);
					setIOStateMessage.setCosmeticLEDBitField(9, 0);
					setIOStateMessage.setCosmeticLEDBitField(10, 0);
					break;
				case 3:
					setIOStateMessage.setCosmeticLEDBitField(8, 1);
					setIOStateMessage.setCosmeticLEDBitField(9, 1);
					setIOStateMessage.setCosmeticLEDBitField(10, 0);
					break;
				case 4:
					setIOStateMessage.setCosmeticLEDBitField(8, 0);
					setIOStateMessage.setCosmeticLEDBitField(9, 0);
					setIOStateMessage.setCosmeticLEDBitField(10, 1);
					break;
				case 5:
					setIOStateMessage.setCosmeticLEDBitField(8, 0);
					setIOStateMessage.setCosmeticLEDBitField(9, 1);
					setIOStateMessage.setCosmeticLEDBitField(10, 1);
					break;
				case 6:
					setIOStateMessage.setCosmeticLEDBitField(8, 1);
					setIOStateMessage.setCosmeticLEDBitField(9, 0);
					setIOStateMessage.setCosmeticLEDBitField(10, 1);
                    break;
				case 7:
					setIOStateMessage.setCosmeticLEDBitField(8, 1);
				    setIOStateMessage.setCosmeticLEDBitField(9, 1);
				    setIOStateMessage.setCosmeticLEDBitField(10, 1);
				    break;
			}
		
		    setIOStateMessage.setDestChannel(MessageBuilder.CHANNEL_IO_BUTTONS_LEDS);
		    setIOStateMessage.setDestNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT);
		    setIOStateMessage.setTag(0);

		    ByteLump[] result = linkEncoder.processByteLump(setIOStateMessage, 0);
			
			await mPort.write(result[0].payload, false);
		    return true;
		}


    }
}
