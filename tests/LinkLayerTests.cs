/*
 * Round-trips data through LinkEncoder and LinkDecoder16, set up alike with CRC on and 12-bit
 * lengths, and checks the framing byte by byte. The checks cover escaping, the length field, the
 * Sincoda checksums and dropping a corrupt frame.
 */
using com.dorbeza.meposconnect.byteLumpFramework;
using com.dorbeza.meposconnect.linklayer;
using System.Linq;
using Xunit;

namespace com.dorbeza.meposconnect.tests
{
    public class LinkLayerTests
    {
        private static byte[] encode(byte[] data)
        {
            LinkEncoder encoder = new LinkEncoder();
            encoder.setCRCEnable(true);
            encoder.setLengthSize(LinkEncoder.LENGTH_12BIT);
            // The encoder gives back a list of lumps; only the first one's bytes are used.
            return encoder.processByteLump(new ByteLump(data), 0)[0].payload;
        }

        private static ByteLump[] decode(byte[] frames)
        {
            LinkDecoder16 decoder = new LinkDecoder16();
            decoder.setCRCEnable(true);
            decoder.setLengthSize(LinkDecoder16.LENGTH_12BIT);
            return decoder.processByteLump(new ByteLump(frames), 0);
        }

        [Fact]
        public void aFrameEscapesStxAndDleAndDecodesBack()
        {
            byte[] data = { 0x41, CRC.STX, 0x42, CRC.DLE, 0x43 };
            byte[] frame = encode(data);

            // STX and DLE in the data go out as DLE followed by 42h and 50h, so the length byte 5
            // counts the unescaped bytes. Only the first 9 bytes are compared because the CRC
            // follows them.
            Assert.Equal(new byte[] { CRC.STX, 5, 0x41, CRC.DLE, 0x42, 0x42, CRC.DLE, 0x50, 0x43 }, frame.Take(9));
            Assert.Equal(data, decode(frame).Single().payload);
        }

        [Fact]
        public void aLengthAbove127TakesTwoBytes()
        {
            byte[] data = Enumerable.Repeat((byte)0x41, 200).ToArray();
            byte[] frame = encode(data);

            // For 200 bytes, the two bytes after STX are C8h and 01h.
            Assert.Equal(new byte[] { 0xC8, 0x01 }, frame.Skip(1).Take(2));
            Assert.Equal(data, decode(frame).Single().payload);
        }

        [Fact]
        public void aSincodaFrameEndsWithBothChecksumsLowFirst()
        {
            LinkEncoder encoder = new LinkEncoder();
            // Only the Sincoda checksums are on, so the frame is the data byte and the two
            // checksum bytes, with no STX or length.
            encoder.setSincodaCRCEnable(true);

            // 0x80 sets bit 7 of the second checksum, so its polynomial 65h is applied.
            Assert.Equal(new byte[] { 0x80, 0xDD, 0x47 }, encoder.processByteLump(new ByteLump(new byte[] { 0x80 }), 0)[0].payload);
        }

        [Fact]
        public void aFrameWithABadCrcIsDroppedAndTheNextOneKept()
        {
            byte[] bad = encode(new byte[] { 0x41, 0x42 });
            // Byte 2 is the first data byte, after STX and the length, so the CRC no longer
            // matches.
            bad[2] = 0x40;
            byte[] good = encode(new byte[] { 0x43 });

            Assert.Equal(new byte[] { 0x43 }, decode(bad.Concat(good).ToArray()).Single().payload);
        }
    }
}
