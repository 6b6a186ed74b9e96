using System;
using System.Linq;
using com.dorbeza.meposconnect.byteLumpFramework;

namespace com.dorbeza.meposconnect.messages
{
    /// <summary>
    /// This is the message class.  This is the first level
    /// of decodeing for the incoming messages.
    /// </summary>
    public class GAFAMessage : ByteLump
    {

        /**
		 * These are static message stuff.
		 */
        public const byte MAJORVERSION = (byte)1;
        public const byte MINORVERSION = (byte)0;
        public const byte INCREVERSION = (byte)0;

        /**
		 * Here are the index values for accessing bytes in the buffer.
		 */
        private const int MESSDESTCHANIX = 0;
        private const int MESSSRCECHANIX = 1;
        public const int MESSTYPEIX = 2;
        private const int MESSTAGIX = 3;
        public const int MESSHEADERSIZE = 4;
        public const int MESSPAYLOADIX = 4;
        private const int MINMESSSIZE = 4;
        /**
		 * Arbitrary.
		 */
        private const int MAXMESSSIZE = 300;

        /** This is a list of message Types that are understood by the MePOS
		 * devices like the USBMePOS and the mini_MPM 
		 */

        /**
		 * Generic get messages. 
		 */
        public const byte GETSERIAL = (byte)'y';
        public const byte GETVERSION = (byte)'v';
        public const byte PING = (byte)'p';
        public const byte GETCLOCK = (byte)'k';
        public const byte GETMEMORY = (byte)'m';
        public const byte SETMEMORY = (byte)'M';
        public const byte DOTEST = (byte)'T';
        public const byte SWITCHDATA = (byte)'N';
        public const byte GETPCONTROL = (byte)'a';
        public const byte SETPCONTROL = (byte)'A';
        public const byte RESET = (byte)'G';
        public const byte GETSYSINFO = (byte)'z';

        /**
		 * Sensor
		 */
        public const byte GETALLSENSORS = (byte)'h';
        public const byte GETSENSOR = (byte)'c';
        public const byte SETSENSOR = (byte)'C';
        public const byte GETSENSORLOG = (byte)'l';

        /**
		 * Audio
		 */
        public const byte PUTFILESTART = (byte)'C';
        public const byte PUTFILESTOP = (byte)'c';
        public const byte PLAYFILE = (byte)'B';
        public const byte DELETEFILE = (byte)'b';

        /**
		 * Gpio
		 */
        public const byte SETIOSTATE = (byte)'I';

        /**
		 * Generic set messages.
		 */
        public const byte SETSERIAL = (byte)'Y';
        public const byte SETRTCLOCK = (byte)'K';

        public const byte BORED = (byte)'!';

        /**
		 * This is for raw unformatted binary and/or ascii data coming back from
		 * the device.
		 */
        public const byte RAW = (byte)0x00;

        public const byte NOTSUPPORTED = (byte)'a';

        // Response to an unsuccessful request
        public const byte ERRORRESP = (byte)'E';
        // Response codes
        public const byte ERR_NONE = (byte)0x00;	// No errors
        public const byte ERR_NOTIMP = (byte)0x01;	// Unrecognised message type
        public const byte ERR_INVLEN = (byte)0x02;	// Invalid message length
        public const byte ERR_INVVAL = (byte)0x03;	// Invalid message payload
        public const byte ERR_NOTPERM = (byte)0x04;	// Change not permitted
        public const byte ERR_NODATA = (byte)0x05;	// No Data Available
        public const byte ERR_NORESP = (byte)0x06;	// No Response from device
        public const byte ERR_NOREADER = (byte)0x07;	// Reader not available


        /** Method is command
		 * This method returns a true if this is a command
		 */
        public bool isCommand()
        {
            // Bit 7 of the tag byte is the response flag: clear means command, set means response.
            // This assumes at least four payload bytes.
            return ((payload[MESSTAGIX] & 128) == 0);
        }

        /** Method messageType
		 * 
		 * This method returns a string telling the user if this message is
		 * a command or not.
		 */
        public string messageType()
        {
            if (isCommand())
                return "command";
            else
                return "response";
        }

        /** Constructor: GAFAMessage
		 * This constructor is provided so that a complete command type message
		 * can be constructed with one function call.  This is the desired
		 * constructor for all mepos type commands.
		 */
        public GAFAMessage(byte chan, byte com, byte tag, bool cmd, int i) : base(i + MESSHEADERSIZE)
        {
            setDestChannel(chan);
            setSourceNode(1);
            setSourceChannel(8);
            setType(com);
            setTag(tag);
            setCommand(cmd);
        }
        /// <summary>
        /// Allocates header plus i bytes. Destination channel 0, source node 0 and source channel 2
        /// are fixed.
        /// </summary>
        public GAFAMessage(byte com, byte tag, bool cmd, int i) : base(i + MESSHEADERSIZE)
        {
            setDestChannel(0);
            setSourceNode(0);
            setSourceChannel(2);
            setType(com);
            setTag(tag);
            setCommand(cmd);
        }

        /// <summary>
        /// Copies the bytes, so later changes to b do not reach this message.
        /// </summary>
        public GAFAMessage(Byte[] b) : base(b.Length)
        {
            for (int i = 0; i < b.Length; i++)
            {
                payload[i] = b[i];
            }
        }

        /** Method setDestNode
		 * This method sets the destination node field.
		 */
        public void setDestNode(byte n)
        {
            // Only the low nibble survives, so node values above 15 lose their top bits. For
            // example, 0x13 shifted left by 4 keeps node 3.
            payload[MESSDESTCHANIX] &= 15; // zero high nibble
            payload[MESSDESTCHANIX] |= (byte)(n << 4);
        }
        /** Method getDestNode
		 * This method gets the destination node field.
		 */  
        public byte getDestNode()
        {
            return (byte)(payload[MESSDESTCHANIX] >> 4);
        }
        
        /** Method setDestChannel
		 * This method sets the destination channel.
		 */ 
        public void setDestChannel(byte c)
        {
            payload[MESSDESTCHANIX] &= 240; // zero out low nibble
            // c is ORed in without masking, so a value above 15 spills into the node nibble.
            payload[MESSDESTCHANIX] |= c;
        }
        /** Method getDestChannel
		 * This method gets the destination channel from the header of message.
		 */ 
        public byte getDestChannel()
        {
            return (byte)(payload[MESSDESTCHANIX] & 15);
        }

        /** Method setSourceChannel
		 * This method sets the source channel type for the origin of the message.
		 */
        public void setSourceChannel(byte c)
        {
            payload[MESSSRCECHANIX] &= 240; // zero out low nibble
            // Same as the destination channel: values above 15 are not masked and corrupt the node
            // nibble.
            payload[MESSSRCECHANIX] |= c; // the prefered channel type to use
        }
        /** Method getSourceChannel
		 * This method returns the channel type from the message.
		 */
        public byte getSourceChannel()
        {
            return (byte)(payload[MESSSRCECHANIX] & 15);
        }

        /** Method: setSourceNode
		 * This method sets the source of the message to a particular device.
		 */
        public void setSourceNode(byte n)
        {
            payload[MESSSRCECHANIX] &= 15; // zero high nibble

            payload[MESSSRCECHANIX] |= (byte)(n << 4);
        }
        /** Method: getSourceNode
		 * This method returns the source node value from the message.
		 */
        public byte getSourceNode()
        {
            return (byte)(payload[MESSSRCECHANIX] >> 4);
        }

        /** Method, swapSrceDest
		 * This method is used to swap the source and the destination of a 
		 * message.
		 */
        public void swapSrceDest()
        {
            // Both source fields are saved before the source is overwritten. Doing it in the other
            // order would copy the destination onto itself.
            byte sourceNode = getSourceNode();
            byte sourceChannel = getSourceChannel();

            setSourceNode(getDestNode());
            setSourceChannel(getDestChannel());
            setDestNode(sourceNode);
            setDestChannel(sourceChannel);
        }

        /** Method setType
		 * This method sets the type field of the message.
		 */
        public void setType(byte mt)
        {
            payload[MESSTYPEIX] = mt;
        }
        /** Method getType
		 * This method extracts the type field from the message.
		 */
        public byte getType()
        {
            return payload[MESSTYPEIX];
        }

        /** Method: setTag
		 * This methods sets the tag field nibble, but preserves the High Nibble
		 * of the field which contains the command/response flag.
		 */
        public void setTag(byte mt)
        {
            // The old tag is cleared first, so setting 2 over an existing 1 gives 2.
            mt &= 15; // mask of low nibble of argument
            payload[MESSTAGIX] &= 240; // zero out low nibble
            payload[MESSTAGIX] |= mt;
        }
        /** Method: getTag
		 * This method extracts the tags from the low nibble of the tag field.
		 * This is sometimes referred to as the sequence number.
		 */
        public byte getTag()
        {
            return (byte)(payload[MESSTAGIX] & 15); // mask of high nibble
        }

        /** Method: getSequence
		 * This method returns the sequence of the message, which is generally
		 * the low nibble of the tag field.
		 */
        public byte getSequence()
        {
            return (byte)(payload[MESSTAGIX] & 15); // mask of high nibble
        }

        /** Method: setCommand
		 * If the message is a command, set the command 
		 */
        public void setCommand(bool b)
        {
            // true clears bit 7 and false sets it. Bits 4 to 6 are never touched.
            if (b)
            {
                payload[MESSTAGIX] &= 0x7f;
            }
            else
            {
                payload[MESSTAGIX] |= 0x80;
            }
        }

        /** Method: getActualLength
		 * This method returns the length of the message currently represented 
		 * by the payload holder of this class.
		 */
        public int getActualLength()
        {
            return payload.Length;
        }

        /** Method: getMessageSpecificContent
		 * Most commonly used dump for message specific content.
		 */
        public byte[] getMessageSpecificContent()
        {
            // Everything after the four-byte header. A payload shorter than 4 bytes gives a
            // negative size and throws.
            int MessCont = payload.Length - MESSPAYLOADIX;
            byte[] b = new byte[MessCont];

            for (int i = 0; i < MessCont; i++)
            {
                b[i] = payload[MESSPAYLOADIX + i];
            }

            return b;
        }

        /** Method: isWellFormed
		 * This method is used to decide if the message is well formed or
		 * not, such that it has a header+, and does not exceed the maximum
		 * message size.
		 */
        public bool isWellFormed()
        {
            // The length must be between 4 and 300 bytes, inclusive.
            return (getActualLength() >= MINMESSSIZE) && !(getActualLength() > MAXMESSSIZE);
        }

        /** Method, get32BitPayloadValue
		 * This method constructs a 32 bit number with the data from the message.
		 * The caller just has to give the index after the end of the header.
		 */
        public long get32BitPayloadValue(int ix)
        {
            long b = 0;
            for (int i = 3; i >= 0; i--)
            {
                b <<= 8; // shift working value by 8
                b += payload[MESSPAYLOADIX + ix + i];
            }
            return b;
        }

        /** 
         * Method: put32BitPayloadValue
		 * 
         * This method pokes a 32 bit value into a particular location in 
		 * payload.
		 */
        public void put32BitPayloadValue(int ix, long l)
        {

            for (int i = 0; i < 4; i++)
            {
                payload[MESSPAYLOADIX + ix + i] = (byte)(l & 0xff);
                l >>= 8;
            }
        }
    }
}
