using com.dorbeza.meposconnect.byteLumpFramework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.dorbeza.meposconnect.linklayer
{
    /** Central definitions for CRC related functions */
    public class CRC
    {
        /// <summary>
        /// The frame start byte and the escape byte; an escaped byte is sent as DLE followed by the
        /// byte XOR 0x40.
        /// </summary>
        public const byte STX = 0x02;
        public const byte DLE = 0x10;
        public const byte BIT6 = 0x40;

        public ushort currentValue;
        public CRC()
        {
            this.currentValue = 0;
        }

        /**
         * Add the next byte to the CRC
         */
        public void addToCRC(byte b)
        {
            for (int i = 0; i < 8; i++)
            {
                byte newbit = (byte)(0x80 >> i);
                if ((b & newbit) != 0)
                {
                    currentValue ^= 0x8000;
                }
                if ((currentValue & 0x8000) != 0)
                {
                    currentValue = (ushort)((currentValue << 1) ^ 4129);
                }
                else
                {
                    currentValue <<= 1;
                }
            }
        }

        /** 
         * Get the upper (most significant) byte of the crc 
         *
         * @return the upper byte of the CRC
         */
        public byte getUpperByte()
        {
            return (byte)((currentValue >> 8) & 0xFF);
        }
        /** 
         * Get the lower (least significant) byte of the crc 
         *
         * @return the lower byte of the CRC
         */
        public byte getLowerByte()
        {
            return (byte)(currentValue & 0xFF);
        }
        /** 
         * Set the upper (most significant) byte of the crc 
         *
         * @param b the new value for the upper byte of the CRC
         */
        public void setUpperByte(byte b)
        {
            int hold = b & 0xFF;

            hold <<= 8;
            hold &= 0xFF00;
            currentValue &= 0x00FF;  // clear upper bits
            currentValue |= (UInt16)hold;
        }
        /** 
         * Set the lower (least significant) byte of the crc 
         *
         * @param b the new value for the lower byte of the CRC
         */
        public void setLowerByte(byte b)
        {
            int hold = b & 0xFF;

            currentValue &= 0xFF00;   // clear lower
            currentValue |= (UInt16)hold;
        }

        /** 
         * Check if this CRC equals another (c) 
         *
         * @param c the CRC to compare to this
         * @return boolean for equality
         */
        public bool equals(CRC c)
        {
            return (c.currentValue == this.currentValue);
        }
    }
    /**
     * The LinkDecoder takes a frame produced by a MePOS device to a reconstituted byte array.
     *
     * <p>Important errors to note (that could be injected as a decoder status) are:
     * <LI> Bad CRC
     * <LI> Double DLE
     * <LI> Zero length
     * <LI> DLE at end of frame
     * </p>
     */
    public class LinkDecoder16 : AbstractBLProcessor
    {
        /// <summary>
        /// abortFrame puts the decoder in the seek-STX state with an empty canvas.
        /// </summary>
        public LinkDecoder16()
            : base(1)
        {
            frameCanvas = new byte[MAXCANVASSIZE];
            quotedCRC = new CRC();
            abortFrame(null);
        }

        /** Set the CRC enable flag
        *
        * Warning: This must be set the same in the encoder as the decoder
        * 
        * @param b the new setting for the CRC enable flag
        */
        public void setCRCEnable(bool b)
        {
            doCRC = b;
        }
        /** Set the length bits size
        *
        * Warning: This must be set to be the same in the encoder and decoder 
        * 
        * @param i the new value of the length of bits in the LEN field
        */
        public void setLengthSize(int i)
        {
            lengthSize = i;  // the appropriate choices are listed in the header
        }

        /// <summary>
        /// Incoming frames over 8000 bytes are dropped.
        /// </summary>
        private const int MAXCANVASSIZE = 8000;
        private int usedCanvas;
        private byte[] frameCanvas;
        private const int SEEKSTX = 0;
        private const int ISLENGTH = 2;
        private const int ISLENGTH2 = 3;
        private const int ISDATA = 4;
        private const int ISCRC1 = 5;
        private const int ISCRC2 = 6;
        private int state;
        private bool doingDLE;
        private int quotedLength1;
        private int quotedLength2;
        private int quotedLengthTot;
        private CRC quotedCRC;
        private bool doCRC;
        /** A list of possible Length sizes supported by the LinkEncoder / LinkDecoder16 */
        public const int LENGTH_8BIT = 0;
        public const int LENGTH_12BIT = 1;
        public const int LENGTH_16BIT = 2;
        private int lengthSize = LENGTH_12BIT;

        private List<ByteLump> returnBLarray;

        public override int determineOutChannel(ByteLump inbl, ByteLump outbl, int i)
        {
            return 0;
        }

        private void abortFrame(String errMsg)
        {
            // send out an error message if you really want to
            //
            this.state = SEEKSTX;
            this.doingDLE = false;
            this.usedCanvas = 0;
        }

        /// <summary>
        /// State persists between calls, so a frame may span several lumps; every frame completed
        /// here is returned.
        /// </summary>
        public override ByteLump[] processByteLump(ByteLump bl, int i)
        {
            returnBLarray = new List<ByteLump>();
            // loop around, pulling bytes out of the bytelump, and process each one of them
            //
            for (int j = 0; j < bl.sizeInBytes; j++)
            {
                byte b = bl.payload[j];
                switch (b)
                {
                    case CRC.STX:
                        // A stray STX drops the partial frame and starts a new one.
                        if (this.state != SEEKSTX)
                        {
                            this.abortFrame("STX found when not expected");
                        }
                        // Falls through to ISLENGTH even after an abort, so any STX begins a
                        // frame, and a stray DLE before it escapes nothing.
                        this.doingDLE = false;
                        this.state = ISLENGTH;
                        continue;
                    // A second DLE in a row is invalid, because DLE is never sent unescaped after
                    // an escape.
                    case CRC.DLE:
                        if (doingDLE)
                        {
                            this.abortFrame("Double DLE found");
                            continue;
                        }
                        else
                        {
                            this.doingDLE = true;
                            continue;
                        }
                    default:
                        this.processByteDefault(b);
                        break;
                }

            }
            return returnBLarray.ToArray();
        }

        private void processByteDefault(byte b)
        {
            if (this.doingDLE)
            {
                // Undoes the escaping, so DLE 0x42 gives STX.
                b ^= CRC.BIT6;
                this.doingDLE = false;
            }
            switch (this.state)
            {
                case SEEKSTX:
                default:
                    break;

                case ISLENGTH:
                    this.processSmallLength(b);
                    break;

                case ISLENGTH2:
                    this.processLargeLength(b);
                    break;

                case ISDATA:
                    this.frameCanvas[this.usedCanvas++] = b;
                    // The canvas is compared against the quoted length, which excludes the length
                    // bytes.
                    if (this.usedCanvas == quotedLengthTot)
                    {
                        if (this.doCRC)
                        {
                            this.state = ISCRC1;
                        }
                        else
                        { // no CRC expected, send the frame out straight away
                            // Outputs the frame without any CRC check.
                            returnBLarray.Add(new ByteLump(frameCanvas, 0, usedCanvas));
                            this.abortFrame(null);
                        }
                    }
                    // Can only trip when the quoted length exceeds the canvas size.
                    else if (this.usedCanvas >= MAXCANVASSIZE)
                    {
                        this.abortFrame("Canvas overrun of incoming frame");
                    }
                    return;

                case ISCRC1:
                    this.quotedCRC.setUpperByte(b);
                    this.state = ISCRC2;
                    return;

                case ISCRC2:
                    this.quotedCRC.setLowerByte(b);
                    CRC decodedCRC = new CRC();
                    // The CRC covers the length bytes as they were sent, then the data, and never
                    // the CRC itself.
                    decodedCRC.addToCRC((byte)quotedLength1);
                    // The second length byte counts only when it was actually sent: always for
                    // 16-bit, and only when the top bit is set for 12-bit.
                    if (lengthSize == LENGTH_16BIT ||
                        (lengthSize == LENGTH_12BIT && quotedLength1 >= 0x80))
                    {
                        decodedCRC.addToCRC((byte)quotedLength2);
                    }
                    for (int i = 0; i < usedCanvas; i++)
                    {
                        decodedCRC.addToCRC(frameCanvas[i]);
                    }
                    if (!quotedCRC.equals(decodedCRC))
                    {
                        this.abortFrame("CRC error in frame");
                    }
                    else
                    {
                        // Copies the frame before abortFrame resets the canvas for reuse.
                        this.returnBLarray.Add(new ByteLump(frameCanvas, 0, usedCanvas));
                        this.abortFrame(null);
                    }
                    break;
            }
        }

        private void processSmallLength(byte b)
        {
            // A zero length is rejected; a length byte is read only after STX.
            this.quotedLength1 = b & 0xFF;
            switch (this.lengthSize)
            {
                default:
                    break;

                case LENGTH_8BIT:
                    this.quotedLengthTot = this.quotedLength1;
                    if (this.quotedLengthTot == 0)
                    {
                        this.abortFrame("Zero length (8 bit) frame indicated");
                        return;
                    }
                    this.state = ISDATA;
                    break;

                case LENGTH_12BIT:
                    // In 12-bit mode a first byte below 0x80 is the whole length; otherwise a
                    // second byte follows.
                    if (this.quotedLength1 == 0)
                    {
                        this.abortFrame("Zero length (12 bit) frame indicated");
                    }
                    else if (this.quotedLength1 < 0x80)
                    {
                        this.quotedLengthTot = this.quotedLength1;
                        this.state = ISDATA;
                    }
                    else
                    {
                        this.state = ISLENGTH2;
                    }
                    break;

                case LENGTH_16BIT:
                    this.state = ISLENGTH2;
                    break;
            }
        }

        private void processLargeLength(byte b)
        {
            this.quotedLength2 = b & 0xFF;
            switch (this.lengthSize)
            {
                case LENGTH_12BIT:
                    // 12-bit length: second byte*128 + low 7 bits of the first; 0x85 0x02 gives
                    // 2*128+5 = 261.
                    this.quotedLengthTot = this.quotedLength2;
                    this.quotedLengthTot <<= 7;
                    this.quotedLengthTot += this.quotedLength1 & 0x7F;
                    if (this.quotedLengthTot == 0)
                    {
                        this.abortFrame("Zero length (12 bit) frame indicated");
                    }
                    else
                        this.state = ISDATA;
                    break;

                case LENGTH_16BIT:
                    // 16-bit length is little-endian: 0x05 0x01 gives 261.
                    this.quotedLengthTot = this.quotedLength2;
                    this.quotedLengthTot <<= 8;
                    this.quotedLengthTot += this.quotedLength1;
                    if (this.quotedLengthTot == 0)
                    {
                        this.abortFrame("Zero length (16 bit) frame indicated");
                    }
                    else
                        this.state = ISDATA;
                    break;
            }
        }
    }
}
