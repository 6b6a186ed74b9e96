using com.dorbeza.meposconnect.byteLumpFramework;
using System;

namespace com.dorbeza.meposconnect.linklayer
{
    /**
     * The LinkEncoder takes a DataLink frame and encodes it for transmission to the MePOS device.
     *
     * This could probably be each much more efficient without the use of the sendByte method calls 
     * but these show the exact transformations being performed.
     */
    class LinkEncoder : AbstractBLProcessor
    {
        /// <summary>
        /// Output canvas size; a frame reaching it throws and resets the canvas.
        /// </summary>
        private const int MAXCANVASSIZE = 40000;
        public LinkEncoder()
            : base(1)
        {
            frameCanvas = new byte[MAXCANVASSIZE];
        }

        public LinkEncoder(MePOSLogger log)
            : base(1)
        {
            frameCanvas = new byte[MAXCANVASSIZE];
            this.mLogger = log;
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

        /** Set the Sincoda CRC enable flag
        *
        *  Set the Sincoda CRC enable flag - i.e. whether the encoder needs to generate 
        *  a sincoda CRC and append it to the message
        *
        * @param b the new setting for the CRC enable flag
        */
        public void setSincodaCRCEnable(bool b)
        {
            doSincodaCRC = b;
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

        private int usedCanvas;
        private byte[] frameCanvas;
        private bool doCRC;
        private bool doSincodaCRC;
        /** A list of possible Length sizes supported by the LinkEncoder / LinkDecoder16 */
        public const int LENGTH_8BIT = 0;
        public const int LENGTH_12BIT = 1;
        public const int LENGTH_16BIT = 2;
        private MePOSLogger mLogger;

        private int lengthSize = LENGTH_12BIT;

        public override int determineOutChannel(ByteLump inbl, ByteLump outbl, int i)
        {
            return 0;
        }

        /// <summary>
        /// Throws on the byte that fills the last slot, so at most 39999 bytes fit.
        /// </summary>
        private void sendByte(byte b)
        {
            this.frameCanvas[usedCanvas++] = b;
            if (usedCanvas == MAXCANVASSIZE)
            {
                usedCanvas = 0;
                throw new IndexOutOfRangeException("LinkEncoder frame overrun");
            }
        }
        private void sendEscaped(byte b)
        {
            // Only STX and DLE are escaped, as DLE followed by the byte XOR 0x40.
            if (b == CRC.STX || b == CRC.DLE)
            {
                sendByte(CRC.DLE);
                sendByte((byte)(b ^ CRC.BIT6));
            }
            else
                sendByte(b);
        }
        /// <summary>
        /// The CRC is taken over the unescaped byte, matching the decoder, which removes escapes
        /// first.
        /// </summary>
        private void sendEscapedCRC(byte b, CRC crc)
        {
            sendEscaped(b);            // sends the escaped byte
            crc.addToCRC(b);           // adds to crc running total
        }

        /// <summary>
        /// Returns crc2 in the high byte and crc1 in the low byte; both start at 0x11.
        /// </summary>
        private int generateSincodaCRC(ByteLump bl)
        {
            /*
            * This algorithm generates a sincoda message CRC which is essentially two CRC's:
            * the first (polynomial 95h) goes in the low byte, the second (polynomial 65h)
            * in the high byte.
            */

            int crc1;
            int crc2;					// crc temporary values stored in decimal
            int K;
            int j, msgLength;

            crc1 = 17; //   11h, starting value of crc1
            crc2 = 17; //   crc2's starting value

            msgLength = bl.sizeInBytes;

            for (K = 0; K < msgLength; K++)
            {
                crc1 ^= bl.payload[K];	// initial Exclusive OR
                j = crc1 & 1;
                crc1 >>= 1;		// shift right 1 bit
                if (j == 1)
                    crc1 ^= 149;	// 95h, exclusive OR with polynomial of 8bit
                crc1 &= 0xFF;

                crc2 ^= bl.payload[K];			// initial Exclusive OR

                j = crc2 & 128;			// hex 80, get bit 7
                crc2 <<= 1;		// shift left 1 bit
                if (j == 128)
                    crc2 ^= 101;		// 65h, exclusive OR by polynomial of 15 bit
                crc2 &= 0xFF;

            }
            return (crc2 << 8) | crc1;
        }

        /// <summary>
        /// The canvas is reset on every call, so each lump becomes one frame.
        /// </summary>
        public override ByteLump[] processByteLump(ByteLump bl, int c)
        {
            this.usedCanvas = 0;

            if (doSincodaCRC == false)
            {
                this.sendByte(CRC.STX);
                // An empty lump produces a lone STX with no length or CRC.
                if (bl.sizeInBytes > 0)
                {
                    CRC c1 = new CRC();
                    switch (this.lengthSize)
                    {     // assume 127 unless 8bit
                        case LENGTH_8BIT:
                            this.sendEscapedCRC((byte)(bl.sizeInBytes & 0xFF), c1);
                            break;
                        case LENGTH_12BIT:
                            // Above 127, the first byte carries flag 0x80 with the low 7 bits, and
                            // the second carries the bits above them; for example, 261 gives 0x85
                            // 0x02.
                            if (bl.sizeInBytes > 0x7F)
                            {
                                this.sendEscapedCRC((byte)(0x80 | (bl.sizeInBytes & 0xFF)), c1);
                                this.sendEscapedCRC((byte)((bl.sizeInBytes >> 7) & 0xFF), c1);
                            }
                            else
                                this.sendEscapedCRC((byte)(bl.sizeInBytes & 0xFF), c1);
                            break;
                        case LENGTH_16BIT:
                            this.sendEscapedCRC((byte)(bl.sizeInBytes & 0xFF), c1);
                            this.sendEscapedCRC((byte)((bl.sizeInBytes >> 8) & 0xFF), c1);
                            break;
                    }
                    for (int i = 0; i < bl.sizeInBytes; i++)
                    {
                        this.sendEscapedCRC(bl.payload[i], c1);
                    }

                    if (doCRC)
                    {
                        // CRC bytes are escaped but not added to the running CRC, and the upper
                        // byte is sent first.
                        this.sendEscaped(c1.getUpperByte());
                        this.sendEscaped(c1.getLowerByte());
                    }
                }
                ByteLump[] returnBLarray = new ByteLump[1];
                returnBLarray[0] = new ByteLump(frameCanvas, 0, usedCanvas);

                return returnBLarray;
            }
            else   // we do Sincoda CRCs, don't care about a whole frame thing
            {
                ByteLump[] returnBLarray = new ByteLump[1];

                // In the second mode there is no STX, length or escaping: just the data followed
                // by the 2-byte CRC, low byte first.
                ByteLump retbl = new ByteLump(bl.sizeInBytes + 2);
                for (int p = 0; p < bl.sizeInBytes; p++)
                {
                    retbl.payload[p] = bl.payload[p];
                }

                int crc = this.generateSincodaCRC(bl);

                retbl.payload[bl.sizeInBytes] = (byte)(crc & 0xFF);
                retbl.payload[bl.sizeInBytes + 1] = (byte)((crc & 0xFF00) >> 8);
                returnBLarray[0] = retbl;
                return returnBLarray;
            }
        }
    }
}
