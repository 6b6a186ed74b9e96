/*
 * Builds receipts from given lines and checks the exact bytes that ReceiptComposer produces for a
 * printer ID and connection type. compose returns the composer's list of byte parts. lineBytes
 * checks the header and footer parts, then joins the parts in between. The expected bytes are
 * written as ISO-8859-1 strings of escape sequences.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Xunit;

namespace com.dorbeza.meposconnect.tests
{
    public class ReceiptComposerTests
    {
        /// <summary>
        /// With default receipt settings, the last two parts joined give these four bytes: a feed
        /// of 12 followed by the cut.
        /// </summary>
        private static readonly byte[] FEED_12_FULL_CUT = { 0x14, 12, 0x1B, 0x69 };

        private static List<byte[]> compose(PrinterIDs printer, MePOSConnectionType connection, params MePOSReceiptLine[] lines)
        {
            MePOSReceipt receipt = new MePOSReceipt();
            foreach (MePOSReceiptLine line in lines)
            {
                receipt.addLine(line);
            }
            return new ReceiptComposer().withPrinterId(printer).withMePOSConnectionType(connection).compose(receipt);
        }

        /// <summary>
        /// The bytes of the lines alone, without the header feed before them and the footer and cut after.
        /// </summary>
        private static byte[] lineBytes(PrinterIDs printer, MePOSConnectionType connection, params MePOSReceiptLine[] lines)
        {
            List<byte[]> parts = compose(printer, connection, lines);
            Assert.Equal(new byte[] { 0x14, 0 }, parts[0]);
            Assert.Equal(FEED_12_FULL_CUT, parts.Skip(parts.Count - 2).SelectMany(p => p));
            // For five parts this takes parts 1 and 2: part 0 is the header feed, and parts 3 and
            // 4 are the footer.
            return parts.Skip(1).Take(parts.Count - 3).SelectMany(p => p).ToArray();
        }

        private static byte[] bytes(string s)
        {
            return Encoding.GetEncoding("ISO-8859-1").GetBytes(s);
        }

        [Fact]
        public void aPriceLineIsPaddedToTheWidthOfEachPrinter()
        {
            MePOSReceiptPriceLine line = new MePOSReceiptPriceLine("Tea", 0, "1.20", 0);

            // The widths differ by printer: 3 + 35 + 4 = 42 columns on SEWOO and 3 + 37 + 4 = 44
            // on COGNITIVE. Each text run is wrapped in ESC t with the printer's value (0x10 or
            // 0x08) and ends with ESC R 0.
            Assert.Equal(bytes("\u001bt\u0010Tea\u001bR\0" + new string(' ', 35) + "\u001bt\u00101.20\u001bR\0\n"),
                lineBytes(PrinterIDs.SEWOO, MePOSConnectionType.WIFI, line));
            Assert.Equal(bytes("\u001bt\u0008Tea\u001bR\0" + new string(' ', 37) + "\u001bt\u00081.20\u001bR\0\n"),
                lineBytes(PrinterIDs.COGNITIVE, MePOSConnectionType.USB, line));
        }

        [Fact]
        public void aTextLineSetsAndCancelsEachStyleFlag()
        {
            // Style 15 has four bits set, which matches the four commands switched on with 1
            // before the text and off with 0 after it. The euro sign is expected as byte 0x80.
            MePOSReceiptTextLine line = new MePOSReceiptTextLine("Hi €", 15, 1, 2);

            Assert.Equal(bytes("\u001ba0\u001ba2" + "\u001bE\u0001\u001bI\u0001\u001b-\u0001\u001dB\u0001" + "\u0013\u0012"
                    + "\u001bt\u0010Hi \u0080\u001bR\0" + "\u001bE\0\u001bI\0\u001b-\0\u001dB\0\n"),
                lineBytes(PrinterIDs.SEWOO, MePOSConnectionType.WIFI, line));
        }

        [Fact]
        public void aSingleCharLineFillsTheWidth()
        {
            // 44 characters is the same COGNITIVE width as in the price line test.
            Assert.Equal(bytes(new string('=', 44) + "\n"),
                lineBytes(PrinterIDs.COGNITIVE, MePOSConnectionType.WIFI, new MePOSReceiptSingleCharLine('=')));
        }

        [Fact]
        public void eachBarcodeTypeIsCentredWithItsHeightAndEnds()
        {
            // ESC a 49 centres the line, GS H 2 places the readable text, and GS h 54 sets the
            // height.
            byte[] start = { 0x1B, 0x61, 49, 0x1D, 0x48, 2, 0x1D, 0x68, 54 };
            byte[] pdfStored = { 0x1D, 0x28, 0x6B, 6, 0, 0x30, 0x50, 0x30, 0x50, 0x44, 0x46, 0x1D, 0x28, 0x6B, 3, 0, 0x30, 0x51, 0x30 };

            // Types 0 and 1 become GS k with 0 and 4, and the data is followed by a terminating 0.
            Assert.Equal(start.Concat(new byte[] { 0x1D, 107, 0, 0x30, 0x31, 0 }),
                lineBytes(PrinterIDs.SEWOO, MePOSConnectionType.WIFI, new MePOSReceiptBarcodeLine(0, "01")));
            Assert.Equal(start.Concat(new byte[] { 0x1D, 107, 4, 0x41, 0 }),
                lineBytes(PrinterIDs.SEWOO, MePOSConnectionType.WIFI, new MePOSReceiptBarcodeLine(1, "A")));
            Assert.Equal(start.Concat(new byte[] { 0x1D, 0x6B, 0x0A, 0x50, 0x44, 0x46, 0 }),
                lineBytes(PrinterIDs.COGNITIVE, MePOSConnectionType.USB, new MePOSReceiptBarcodeLine(2, "PDF")));
            // On GENERIC_WIFI the same barcode is stored with GS ( k and then printed, where on
            // USB it goes through GS k 10. The store length of 6 is 3 function bytes plus the 3
            // data bytes.
            Assert.Equal(start.Concat(pdfStored).Concat(new byte[] { 0 }),
                lineBytes(PrinterIDs.COGNITIVE, MePOSConnectionType.GENERIC_WIFI, new MePOSReceiptBarcodeLine(2, "PDF")));
        }

        [Fact]
        public void feedsAndCutsFrameTheLines()
        {
            MePOSReceipt receipt = new MePOSReceipt();
            receipt.setHeaderFeed(2);
            receipt.addLine(new MePOSReceiptFeedLine(3));
            receipt.setCutType(1);

            // Cut type 1 gives ESC m followed by a feed of 4, where the default cut gives ESC i
            // with no feed after it.
            Assert.Equal(new byte[] { 0x14, 2, 0x14, 3, 0x14, 12, 0x1B, 0x6D, 0x14, 4 },
                new ReceiptComposer().withPrinterId(PrinterIDs.SEWOO).compose(receipt).SelectMany(p => p));
        }

        [Fact]
        public void anImageBecomesBandsOf24DotRows()
        {
            // The left 128 of the 255 columns are black and the rest are white.
            Bitmap image = new Bitmap(255, 12);
            for (int x = 0; x < 255; x++)
            {
                for (int y = 0; y < 12; y++)
                {
                    image.SetPixel(x, y, x < 128 ? Color.Black : Color.White);
                }
            }

            byte[] band = lineBytes(PrinterIDs.SEWOO, MePOSConnectionType.WIFI, new MePOSReceiptImageLine(image));

            // 5 header bytes (ESC * 32, nL 0xFF, nH 0) plus 3 bytes for each of the 255 columns
            // plus a line feed: 771 bytes.
            Assert.Equal(5 + 255 * 3 + 1, band.Length);
            // The scaling blurs the top and bottom rows; the middle byte of the first column is dark.
            Assert.Equal(new byte[] { 0x1B, 0x2A, 32, 0xFF, 0x00 }, band.Take(5));
            Assert.Equal(0xFF, band[6]);
            // The last column is white and gives three zero bytes, followed by the 0x0A line feed.
            Assert.Equal(new byte[] { 0, 0, 0, 0x0A }, band.Skip(band.Length - 4));
        }
    }
}
