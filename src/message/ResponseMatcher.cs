/*
 * Splits raw bytes from the device into link-layer frames and maps each frame to a
 * MePOSMessageResponse by its GAFA type byte. A single LinkDecoder16 is set up in the constructor
 * and reused on every call. processResponsesFromMePOS gives one response per decoded frame, in
 * frame order, while matchIncomingWithType only reports whether any frame has the expected type.
 * SETIOSTATE frames are answered by writing an acknowledgement through the connection manager, so
 * withConnectionManager must be called first or no acknowledgement is sent.
 */
using com.dorbeza.meposconnect.byteLumpFramework;
using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace com.dorbeza.meposconnect.message
{
    public class ResponseMatcher
    {
        /// <summary>
        /// Offset into the message-specific content, which starts after the 4-byte header, so this
        /// is payload byte 10 of the whole message.
        /// </summary>
        private const int POS_IO_CONTROL_STATE = 6;
        private MePOSLogger mLogger;
        private LinkDecoder16 linkDecoder;
        private AbstractConnectionManager connectionManager;

        /// <summary>
        /// The logger is used only by matchIncomingWithType.
        /// </summary>
        public ResponseMatcher(MePOSLogger mLogger)
        {
            this.mLogger = mLogger;
            linkDecoder = new LinkDecoder16();
            // Frames are decoded with CRC checking on and the 12-bit length field, so the device's
            // framing must match these settings.
            linkDecoder.setCRCEnable(true);
            linkDecoder.setLengthSize(LinkDecoder16.LENGTH_12BIT);
        }

        /// <summary>
        /// Returns this so it can be chained after the constructor; without it processIOState does
        /// nothing.
        /// </summary>
        public ResponseMatcher withConnectionManager(AbstractConnectionManager mPort)
        {
            connectionManager = mPort;
            return this;
        }

        public async Task<List<MePOSMessageResponse>> processResponsesFromMePOS(Byte[] buffer)
        {
            List<MePOSMessageResponse> responses = new List<MePOSMessageResponse>();

            // An empty buffer gives an empty list without touching the decoder.
            if (buffer.Length == 0)
            {
                return responses;
            }

            ByteLump b = new ByteLump(buffer);
            // Each decoded item's payload still holds the 4-byte GAFA header, which GAFAMessage
            // reads for the type and the tag.
            var lpArray = linkDecoder.processByteLump(b, 0);
            foreach (var item in lpArray)
            {
                GAFAMessage gafaResp = new GAFAMessage(item.payload);
                byte type = gafaResp.getType();
                Byte[] messageSpecific = gafaResp.getMessageSpecificContent();
                switch (type)
                {
                    // The acknowledgement write is awaited before IO_CHANGE is added, so a failing
                    // write ends the call without returning the list.
                    case GAFAMessage.SETIOSTATE:
                        await processIOState(gafaResp);
                        responses.Add(MePOSMessageResponse.IO_CHANGE);
                        break;
                    case GAFAMessage.SWITCHDATA:
                        responses.Add(processSwitchData(gafaResp));
                        break;
                    case GAFAMessage.GETPCONTROL:
                        responses.Add(processPortControlState(messageSpecific));
                        break;
                    case GAFAMessage.GETSYSINFO:
                        responses.Add(processSysInfo(messageSpecific));
                        break;
                    default:
                        responses.Add(MePOSMessageResponse.UNKNOWN);
                        break;
                }
            }

            return responses;
        }

        /// <summary>
        /// Stops at the first frame whose type equals packageTypeExpected and logs its content
        /// decoded as UTF-8; later frames are not looked at, and a null or empty buffer gives
        /// false.
        /// </summary>
        public bool matchIncomingWithType(Byte[] buffer, byte packageTypeExpected)
        {
            if (buffer == null || buffer.Length < 1)
            {
                return false;
            }

            ByteLump b = new ByteLump(buffer);
            var lpArray = linkDecoder.processByteLump(b, 0);
            if (lpArray.Length != 0)
            {
                foreach (var item in lpArray)
                {
                    GAFAMessage gafaResp = new GAFAMessage(item.payload);
                    byte type = gafaResp.getType();

                    if (type == packageTypeExpected)
                    {
                        string respString = Encoding.UTF8.GetString(gafaResp.getMessageSpecificContent());
                        mLogger.log("Buffer reads: " + respString);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the reply by swapping addresses: the incoming destination node and channel become
        /// the reply's source, and the incoming source becomes its destination. The incoming tag's
        /// low nibble is kept, so the reply carries the same sequence number.
        /// </summary>
        private byte[] prepareIOChangeAckFromIncoming(GAFAMessage gafaMsg)
        {
            byte sChan = gafaMsg.getDestChannel();
            byte sNode = gafaMsg.getDestNode();
            byte dChan = gafaMsg.getSourceChannel();
            byte dNode = gafaMsg.getSourceNode();
            int tag = gafaMsg.getTag() & 15;
            SetIOStateMessage ioState = new SetIOStateMessage();
            ioState.setDestChannel(dChan);
            ioState.setDestNode(dNode);
            ioState.setSourceChannel(sChan);
            ioState.setSourceNode(sNode);
            ioState.setTag((byte)(tag + 128));

            return ioState.payload;
        }

        private MePOSMessageResponse processSwitchData(GAFAMessage message)
        {
            // isCommand is true when bit 7 of the tag byte is clear, so a tag byte of 0x05 gives
            // ERROR_PRINTER_NOT_OK and 0x85 gives PRINT_ACKNOWLEDGED.
            if (message.isCommand())
            {
                return MePOSMessageResponse.ERROR_PRINTER_NOT_OK;
            } else
            {
                return MePOSMessageResponse.PRINT_ACKNOWLEDGED;
            }
        }

        private async Task processIOState(GAFAMessage gafaMsg)
        {
            // With no connection manager the frame is still reported as IO_CHANGE, but no
            // acknowledgement goes out.
            if (connectionManager != null)
            {
                Byte[] ack = prepareIOChangeAckFromIncoming(gafaMsg);
                await connectionManager.write(ack);
            }
        }

        private MePOSMessageResponse processPortControlState(byte[] messageSpecific)
        {
            // The content must be exactly 18 bytes, a 22-byte message, so that offset 6 exists and
            // the frame has the expected form; any other length gives UNKNOWN.
            if (messageSpecific.Length != GetControlStateMessage.GETCONTROL_PAYLOADSIZE)
            {
                return MePOSMessageResponse.UNKNOWN;
            }

            // normal printer state is 4!
            if (messageSpecific[POS_IO_CONTROL_STATE] == 4)
            {
                return MePOSMessageResponse.PRINTER_STATUS_OK;
            }
            else if (messageSpecific[POS_IO_CONTROL_STATE] == 0)
            {
                return MePOSMessageResponse.PRINTER_STATUS_NOT_READY;
            }
            else if (messageSpecific[POS_IO_CONTROL_STATE] == 0x7F)
            {
                return MePOSMessageResponse.CASH_DRAWER_STATE_1;
            }
            else if (messageSpecific[POS_IO_CONTROL_STATE] == 0x3F)
            {
                return MePOSMessageResponse.CASH_DRAWER_STATE_2;
            }
            else
            {
                return MePOSMessageResponse.UNKNOWN;
            }

        }

        /// <summary>
        /// Ignores its input and always returns UNKNOWN.
        /// </summary>
        public MePOSMessageResponse processSysInfo(byte[] messageSpecific)
        {
            // we have no information about how to really retrieve the current status from the sysinfo
            return MePOSMessageResponse.UNKNOWN;
        }
    }
}
