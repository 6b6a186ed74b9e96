/*
 * Turns a MePOSReceipt into an ordered list of printer command byte arrays. compose picks a
 * PrinterConfiguration from the connection type and printer ID, resets the shared byteArray list
 * and adds a header feed. It then hands each receipt line to a per-type method that appends its
 * own arrays, and closes with a footer feed, a knife cut and an optional feed. Text lines are
 * built as strings with control bytes mixed in and converted to ISO-8859-1 bytes; images are
 * scaled to the printer width, thresholded to black and white and sent in bands of 24 rows. The
 * per-line methods read printerConfiguration and byteArray, so they only work after compose has
 * set both.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace com.dorbeza.meposconnect {
    class ReceiptComposer {

        public static byte ESC_CHAR = 0x1B;
        private static byte[] LINE_FEED = { 0x0A };
        private static byte[] SELECT_BIT_IMAGE_MODE_LOW = { ESC_CHAR, 0x2A, 32 };
        private static byte[] SELECT_BIT_IMAGE_MODE_HIGH = { ESC_CHAR, 0x2A, 33 };
        private static byte[] SET_LINE_SPACE_24 = { ESC_CHAR, 51, 24 };
        private static byte[] SET_LINE_SPACE_30 = { ESC_CHAR, 51, 30 };
        private static byte[] SET_CODE_PAGE_1252 = { ESC_CHAR, 0x52, 0x08 };
        private static byte[] SET_CODE_PAGE_DEFAULT = { ESC_CHAR, 0x52, 0x00 };
        private static byte[] SET_SIZE_NORMAL = { 0x13 };
        private static byte[] SET_SIZE_WIDE = { 0x12 };
        private static byte[] SET_BOLD = { ESC_CHAR, 0x45, 0x01 };
        private static byte[] CANCEL_BOLD = { ESC_CHAR, 0x45, 0x00 };
        private static byte[] SET_ITALIC = { ESC_CHAR, 0x49, 0x01 };
        private static byte[] CANCEL_ITALIC = { ESC_CHAR, 0x49, 0x00 };
        private static byte[] SET_UNDERLINED = { ESC_CHAR, 0x2D, 0x01 };
        private static byte[] CANCEL_UNDERLINED = { ESC_CHAR, 0x2D, 0x00 };
        private static byte[] SET_INVERSE = { 0x1D, 0x42, 0x01 };
        private static byte[] CANCEL_INVERSE = { 0x1D, 0x42, 0x00 };
        private static byte[] REAL_TIME_COMMANDS_DISABLED = { 0x1F, 0x7A, 0x01 };
        private static byte[] REAL_TIME_COMMANDS_ENABLED = { 0x1F, 0x7A, 0x00 };
        private static byte[] PERFORM_PARTIAL_KNIFE_CUT = { ESC_CHAR, 0x6D };
        private static byte[] PERFORM_FULL_KNIFE_CUT = { ESC_CHAR, 0x69 };
        private static byte[] JUSTIFY_LEFT = { ESC_CHAR, 0x61, 48 };
        private static byte[] JUSTIFY_CENTER = { ESC_CHAR, 0x61, 49 };
        private static byte[] JUSTIFY_RIGHT = { ESC_CHAR, 0x61, 50 };

        /// <summary>
        /// First byte of every feed pair built here (header, footer, feed lines and feed after
        /// cut); the second byte of the pair is the count.
        /// </summary>
        private const byte MULTI_LINE_FEED = 20; // Size of 1-255; 0x14 is corresponding ASCII character

        private const int RECEIPT_COLS = 44;

        private const char GS = (char)0x1D;

        //cut options
        private const int CUT_TYPE_FULL= 0x00;
        private const int CUT_TYPE_PARTIAL = 0x01;

        //style options
        private const int TEXT_STYLE_NONE = 0x00;
        private const int TEXT_STYLE_BOLD = 0x01;
        private const int TEXT_STYLE_ITALIC = 0x02;
        private const int TEXT_STYLE_UNDERLINED = 0x04;
        private const int TEXT_STYLE_INVERSE = 0x08;

        //size options
        private const int TEXT_SIZE_NORMAL = 0x00;
        private const int TEXT_SIZE_WIDE = 0x01;

        //position options (if for each line)
        private const int TEXT_POSITION_LEFT = 0x00;
        private const int TEXT_POSITION_CENTER = 0x01;
        private const int TEXT_POSITION_RIGHT = 0x02;

        //bar codes
        private const int BARCODE_TYPE_UPCA = 0x00;
        private const int BARCODE_TYPE_CODE39 = 0x01;
        private const int BARCODE_TYPE_PDF417 = 0x02;

        /// <summary>
        /// Scale from a barcode line's height to the byte sent as bar height; see
        /// calculateHeightData.
        /// </summary>
        private const int HEIGHT_RATIO= 154;

        /// <summary>
        /// Output of the current compose call: replaced at its start, appended to in order by every
        /// line method and returned as is, so the caller gets this same list.
        /// </summary>
        List<byte[]> byteArray;

        /// <summary>
        /// Together with the connection type it chooses the configuration and which PDF417 command
        /// form is sent.
        /// </summary>
        PrinterIDs printerId;
        MePOSConnectionType mePOSConnectionType;

        /// <summary>
        /// Set by compose and read by the line methods for the column count, the image width and
        /// the code-page bytes.
        /// </summary>
        PrinterConfiguration printerConfiguration;

        /// <summary>
        /// Defaults to a COGNITIVE printer over USB, which isMePOSInstance counts as a mePOS
        /// connection.
        /// </summary>
        public ReceiptComposer() {
            printerId = PrinterIDs.COGNITIVE;
            mePOSConnectionType = MePOSConnectionType.USB;
        }

        public ReceiptComposer withPrinterId(PrinterIDs printerId) {
            this.printerId = printerId;
            return this;
        }

        public ReceiptComposer withMePOSConnectionType(MePOSConnectionType mePOSConnectionType) {
            this.mePOSConnectionType = mePOSConnectionType;
            return this;
        }

        /// <summary>
        /// Each call starts a new list, so nothing from an earlier call is carried over, and a line
        /// type that matches no case adds nothing. Example with header feed 3, one text line,
        /// footer feed 5, cut type 0 and feed after cut 0: the result holds [20,3], the text bytes,
        /// [20,5] and the full cut, four arrays in all.
        /// </summary>
        public List<byte[]> compose(MePOSReceipt receipt) {
            // Generic connections use the GENERIC configuration whatever printerId is set.
            if (mePOSConnectionType == MePOSConnectionType.GENERIC_USB || mePOSConnectionType == MePOSConnectionType.GENERIC_WIFI) {
                //if specific method is not available
                printerConfiguration = new PrinterConfiguration(PrinterIDs.GENERIC);
            } else {
                printerConfiguration = new PrinterConfiguration(printerId);
            }

            byteArray = new List<byte[]>();

            // The header count is cast to a byte, so a count of 300 is sent as 44; the footer and
            // feed counts are cast the same way.
            byteArray.Add(addHeader(receipt.getHeaderFeed()));

            // Each case casts the line to the subclass that matches its lineType, so a mismatch
            // throws InvalidCastException.
            foreach (MePOSReceiptLine line in receipt.getLines()) {
                switch (line.lineType) {
                    case MePOSReceiptLineType.PRICE:
                        composePriceLine((MePOSReceiptPriceLine)line);
                        break;

                    case MePOSReceiptLineType.TEXT:
                        composeTextLine((MePOSReceiptTextLine)line);
                        break;

                    case MePOSReceiptLineType.IMAGE:
                        composePic((MePOSReceiptImageLine)line);
                        break;

                    case MePOSReceiptLineType.SINGLE_CHAR:
                        printSingleCharLine((MePOSReceiptSingleCharLine)line);
                        break;

                    case MePOSReceiptLineType.BARCODE:
                        printBarcode((MePOSReceiptBarcodeLine)line);
                        break;

                    case MePOSReceiptLineType.FEED:
                        printLines((MePOSReceiptFeedLine)line);
                        break;
                }
            }

            byte[] footer = {MULTI_LINE_FEED, (byte)receipt.getFooterFeed()};
            byteArray.Add(footer);

            // Only cut type 0 gives a full cut; any other value, not just CUT_TYPE_PARTIAL, gives
            // a partial cut.
            if (receipt.getCutType() == CUT_TYPE_FULL) {
                byteArray.Add(PERFORM_FULL_KNIFE_CUT);
            } else {
                byteArray.Add(PERFORM_PARTIAL_KNIFE_CUT);
            }

            // The feed after the cut is added only for counts above zero, while the footer feed is
            // always added, even for zero.
            if (receipt.getFeedAfterCut() > 0) {
                byte[] feedAfterCut = { MULTI_LINE_FEED, (byte)receipt.getFeedAfterCut()};
                byteArray.Add(feedAfterCut);
            }

            return byteArray;
        }

        /// <summary>
        /// Pads between the left and right text so that the pair fills
        /// printerConfiguration.receiptCols columns. The padding counts only the visible text, not
        /// the style or code-page bytes wrapped around it. Example with 44 columns, "Tea" and
        /// "2.50": 44 - 3 - 4 = 37 spaces. When the two texts together are wider than the line,
        /// count is negative, the loop does not run and the texts are joined with no space.
        /// </summary>
        void composePriceLine(MePOSReceiptPriceLine line) {
            String printLine= "";

            if (line.leftText.Length > 0) {// 0 length means skip this
                printLine+= addTextFlags(line.leftStyle);
                printLine+= addText(line.leftText);
                printLine+=cancelTextFlags(line.leftStyle);
            }

            int count = printerConfiguration.receiptCols - line.leftText.Length - line.rightText.Length;

            for (int i = 0; i < count; i++) {
                printLine+= " ";
            }

            if (line.rightText.Length > 0) {// 0 length means skip this
                printLine+= addTextFlags(line.rightStyle);
                printLine+= addText(line.rightText);
                printLine+=cancelTextFlags(line.rightStyle);
            }

            printLine+="\n";

            // If the conversion throws, the exception is dropped and this line adds nothing to the
            // output.
            try {
                byteArray.Add(iso8859Bytes(printLine));
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Builds one line as justification, style, size, text and style cancel, then a newline; an
        /// empty text still yields a bare newline and so a blank line. Only the style flags are
        /// cancelled after the text; the justification and size bytes have no matching reset here.
        /// </summary>
        void composeTextLine(MePOSReceiptTextLine line) {
            String printLine= "";

            if (line.text.Length > 0) {// 0 length means skip this
                printLine+= addJustification(line.position);
                printLine+= addTextFlags(line.style);
                printLine+= addTextSize(line.size);
                printLine+= addText(line.text);
                printLine+=cancelTextFlags(line.style);
            }

            printLine+="\n";

            try {
                byteArray.Add(iso8859Bytes(printLine));
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Scales the image to printerConfiguration.horizontalDots wide and to the height computed
        /// below, reads its pixels and hands them to printImage; a null image adds nothing.
        /// </summary>
        void composePic(MePOSReceiptImageLine line) {
            if (line.image == null) {
                return;
            }

            System.Drawing.Bitmap img = line.image;

            int horizontalSize = img.Width;
            int verticalSize = img.Height;
            // Example with a 1152 by 400 image and 576 dots: ratio is 2, the new height is
            // (int)(400 / 2) * 2 = 400 and the width becomes 576.
            float ratio = horizontalSize / (float)printerConfiguration.horizontalDots;

            int newHorizontalSize= printerConfiguration.horizontalDots; //we force it to be as large as the printer can print
            int newVerticalSize = (int)(verticalSize / ratio) * 2; // so the image doesn't look stretched

            System.Drawing.Bitmap bm = new System.Drawing.Bitmap(img, new System.Drawing.Size(newHorizontalSize, newVerticalSize));

            int[][] pixels = getPixelsSlow(bm);
            // Only the scaled copy is disposed here, once its pixels are read; the line's own
            // bitmap is not disposed.
            bm.Dispose();
            printImage(pixels);
        }

        private void printImageBuffer() {
            byte[] bufferPrint = { 0x1D, 0x48, 0 };
            byteArray.Add(bufferPrint);
        }

        #region TEXT CONTENT
        /// <summary>
        /// Fills all receiptCols columns with one character and ends with a newline; character 0
        /// adds nothing.
        /// </summary>
        void printSingleCharLine(MePOSReceiptSingleCharLine line) {
            String printLine= "";

            if (line.chr == (char)0) {// 0 length means skip this
                return;
            }

            for (int i = 0; i < printerConfiguration.receiptCols; i++) {
                printLine+= line.chr;
            }

            printLine+="\n";

            try {
                // As in composePriceLine, a failed conversion drops the line without any error.
                byteArray.Add(iso8859Bytes(printLine));
            } catch (Exception) {
            }
        }
        #endregion

        #region BARCODE

        /// <summary>
        /// Emits centre justification, HRI position, bar height, the type command, the data and a
        /// closing zero byte, each as its own array. Empty data adds nothing at all, while a type
        /// that matches no case still sends the setup arrays and the zero byte, but no data.
        /// </summary>
        void printBarcode(MePOSReceiptBarcodeLine line) {
            if (line.data.Equals("")) {
                return;
            }

            byteArray.Add(JUSTIFY_CENTER);

            //set hri position 
            byte[] barCodePosition = { 0x1D, 0x48, (byte)line.hri }; //hri position "0 - No print, 1 - Above, 2 - Below, 3 - Above and Below"
            byteArray.Add(barCodePosition);

            //set barcode height
            byte[] barHeight = {0x1D, 0x68, calculateHeightData(line.height) };
            // calculateHeightData multiplies by HEIGHT_RATIO, so a height of 0.5 gives 77.
            byteArray.Add(barHeight);

            byte[] barcodeUPCA = { 0x1D, 107, 0 };
            byte[] barcodeCODE39 = { 0x1D, 107, 4 };

            switch (line.type) {
                case BARCODE_TYPE_UPCA:  //we want to send only the barcode data as ASCII characters (with no NUL term)
                    byteArray.Add(barcodeUPCA); //set barcode to UPC-A
                    // The data goes out as UTF-8 bytes, which is one byte per character for plain
                    // digits and capitals.
                    byteArray.Add(System.Text.Encoding.UTF8.GetBytes(line.data));
                    break;
                case BARCODE_TYPE_CODE39:  //we want to send only the barcode data as ASCII characters (with no NUL term)
                    byteArray.Add(barcodeCODE39); //set barcode to CODE39
                    byteArray.Add(System.Text.Encoding.UTF8.GetBytes(line.data));
                    break;
                case BARCODE_TYPE_PDF417:
                    // The PDF417 framing depends on the printer and the connection; see
                    // calculatePDFBytes.
                    calculatePDFBytes(System.Text.Encoding.UTF8.GetBytes(line.data));
                    break;
            }

            // This zero byte follows every barcode type, PDF417 included.
            byteArray.Add(new byte[1]); //one null character
        }
        #endregion

        /// <summary>
        /// Sends one multi-line feed pair; zero lines adds nothing, and counts above 255 wrap when
        /// cast, so 260 becomes 4.
        /// </summary>
        void printLines(MePOSReceiptFeedLine line) {
            if (line.lines == 0) {
                return;
            }

            byte[] feed = { MULTI_LINE_FEED, (byte)line.lines};
            byteArray.Add(feed);
        }

        void printTextLine(MePOSReceiptTextLine line) {
            String printLine = "";

            if (line.text.Length > 0) {// 0 length means skip this
                printLine += addJustification(line.position);
                printLine += addTextFlags(line.style);
                printLine += addTextSize(line.size);
                printLine += addText(line.text);
                printLine += cancelTextFlags(line.style);
            }

            byteArray.Add(System.Text.Encoding.UTF8.GetBytes(printLine + "\n"));
        }

        #region COMPOSE IMAGE

        /// <summary>
        /// Copies the bitmap into a row-major array of packed ARGB ints, indexed by row first, with
        /// one GetPixel call per pixel.
        /// </summary>
        private int[][] getPixelsSlow(System.Drawing.Bitmap image) {
            int width = image.Width;
            int height = image.Height;
            int[][] result = new int[height][];

            for (int row = 0; row < height; row++) {
                result[row] = new int[width];
                for (int col = 0; col < width; col++) {
                    result[row][col] = this.ToArgb(image.GetPixel(col, row));
                }
            }

            return result;
        }

        /// <summary>
        /// Packs the channels as 0xAARRGGBB. An alpha of 255 sets the sign bit, so opaque colours
        /// are negative ints; shouldPrintColor copes with this by masking each byte.
        /// </summary>
        private int ToArgb(System.Drawing.Color color) {
            int a = color.A;
            int r = color.R;
            int g = color.G;
            int b = color.B;
            return (a << 24) | (r << 16) | (g << 8) | (b << 0);
        }

        /// <summary>
        /// Sends the image in bands of 24 rows, one array per band: the bit-image command, the
        /// width as two bytes with the low byte first, three bytes per column from recollectSlice,
        /// then a line feed. Example: a band 576 wide sends 0x40 and 0x02, then 1728 column bytes.
        /// The last band may have fewer than 24 rows, and its missing rows come out blank. The
        /// width is read from each band's first row, so all rows must be the same width, as a
        /// scaled bitmap gives.
        /// </summary>
        private void printImage(int[][] pixels) {
            for (int i = 0; i < pixels.Length; i += 24) {
                MemoryStream byteStream = new MemoryStream(5000);
                byteStream.Write(SELECT_BIT_IMAGE_MODE_LOW, 0, SELECT_BIT_IMAGE_MODE_LOW.Length);//Using 24 pixels per line
                byte[] bytesImageLength = { (byte)((pixels[i].Length) & 0xFF), (byte)(((pixels[i].Length) & 0xFF00) >> 8) }; //bytes request horizontal length
                byteStream.Write(bytesImageLength, 0, bytesImageLength.Length);

                for (int j = 0; j < pixels[i].Length; j++) {
                    byte[] slice = recollectSlice(i, j, pixels);
                    byteStream.Write(slice, 0, slice.Length);
                }

                byteStream.Write(LINE_FEED, 0, LINE_FEED.Length);

                // Copies out only the bytes written so far, not the whole buffer the stream has
                // allocated.
                long streamPos = byteStream.Position;
                byteStream.Position = 0;
                byte[] byteArrayToPrint = new byte[streamPos];
                byteStream.Read(byteArrayToPrint, 0, byteArrayToPrint.Length);
                byteArray.Add(byteArrayToPrint);
            }
        }

        /// <summary>
        /// Builds the three bytes for column x of the band that starts at row y: byte i covers rows
        /// y+8i to y+8i+7, with the top row in bit 7. Example: if only row y+9 is dark, the bytes
        /// are 0x00, 0x40 and 0x00. Rows past the end of the image stay 0.
        /// </summary>
        private byte[] recollectSlice(int y, int x, int[][] img) {
            byte[] slices = new byte[3]; //array holding three bytes
            for (int yy = y, i = 0; yy < y + 24 && i < 3; yy += 8, i++) {
                byte slice = 0;
                for (int b = 0; b < 8; b++) {
                    int yyy = yy + b;
                    if (yyy >= img.Length) {
                        continue;
                    }
                    int col = img[yyy][x];
                    bool v = shouldPrintColor(col);
                    slice |= (byte)((v ? 1 : 0) << (7 - b));
                }
                slices[i] = slice;
            }
            return slices;
        }

        /// <summary>
        /// An opaque pixel prints when its weighted luminance is below 127, and any alpha other
        /// than 255 never prints. Example: pure blue gives (int)(0.114 * 255) = 29 and prints,
        /// while pure green gives 149 and stays blank.
        /// </summary>
        private bool shouldPrintColor(int col) {
            int threshold = 127;
            int a, r, g, b, luminance;
            a = (col >> 24) & 0xff;

            if (a != 0xff) {
                return false;//Ignore transparency
            }

            r = (col >> 16) & 0xff;
            g = (col >> 8) & 0xff;
            b = col & 0xff;
            luminance = (int)(0.299 * r + 0.587 * g + 0.114 * b);

            return luminance < threshold;
        }

        #endregion

        /// <summary>
        /// Returns the set command for each style bit present, as a string whose characters are the
        /// command bytes. Flags combine, so style 5 (bold and underlined) gives SET_BOLD followed
        /// by SET_UNDERLINED.
        /// </summary>
        private string addTextFlags(int lineStyle) {
            string flag = "";

            if ((lineStyle & TEXT_STYLE_BOLD) == TEXT_STYLE_BOLD) {
                flag+= System.Text.Encoding.UTF8.GetString(SET_BOLD);
            }
            if ((lineStyle & TEXT_STYLE_ITALIC) == TEXT_STYLE_ITALIC) {
                flag += System.Text.Encoding.UTF8.GetString(SET_ITALIC);
            }
            if ((lineStyle & TEXT_STYLE_UNDERLINED) == TEXT_STYLE_UNDERLINED) {
                flag += System.Text.Encoding.UTF8.GetString(SET_UNDERLINED);
            }
            if ((lineStyle & TEXT_STYLE_INVERSE) == TEXT_STYLE_INVERSE) {
                flag += System.Text.Encoding.UTF8.GetString(SET_INVERSE);
            }

            return flag;
        }

        /// <summary>
        /// Mirror of addTextFlags that emits the cancel commands in the same order; it is called
        /// after the text with the same style value.
        /// </summary>
        private string cancelTextFlags(int lineStyle) {
            string flag = "";
            if ((lineStyle & TEXT_STYLE_BOLD) == TEXT_STYLE_BOLD) {
                flag += System.Text.Encoding.UTF8.GetString(CANCEL_BOLD);
            }
            if ((lineStyle & TEXT_STYLE_ITALIC) == TEXT_STYLE_ITALIC) {
                flag += System.Text.Encoding.UTF8.GetString(CANCEL_ITALIC);
            }
            if ((lineStyle & TEXT_STYLE_UNDERLINED) == TEXT_STYLE_UNDERLINED) {
                flag += System.Text.Encoding.UTF8.GetString(CANCEL_UNDERLINED);
            }
            if ((lineStyle & TEXT_STYLE_INVERSE) == TEXT_STYLE_INVERSE) {
                flag += System.Text.Encoding.UTF8.GetString(CANCEL_INVERSE);
            }

            return flag;
        }

        /// <summary>
        /// TEXT_POSITION_LEFT is 0, so its test passes for every value and JUSTIFY_LEFT always
        /// comes first. Position 1 then appends JUSTIFY_CENTER after it, 2 appends JUSTIFY_RIGHT,
        /// and 3 appends both.
        /// </summary>
        private string addJustification(int justification) {
            string flag = "";
            if ((justification & TEXT_POSITION_LEFT) == TEXT_POSITION_LEFT) {
                flag += System.Text.Encoding.UTF8.GetString(JUSTIFY_LEFT);
            }
            if ((justification & TEXT_POSITION_CENTER) == TEXT_POSITION_CENTER) {
                flag += System.Text.Encoding.UTF8.GetString(JUSTIFY_CENTER);
            }
            if ((justification & TEXT_POSITION_RIGHT) == TEXT_POSITION_RIGHT) {
                flag += System.Text.Encoding.UTF8.GetString(JUSTIFY_RIGHT);
            }

            return flag;
        }

        /// <summary>
        /// Same pattern: TEXT_SIZE_NORMAL is 0, so SET_SIZE_NORMAL is always emitted, and size 1
        /// adds SET_SIZE_WIDE after it.
        /// </summary>
        private string addTextSize(int size) {
            string flag = "";
            if ((size & TEXT_SIZE_NORMAL) == TEXT_SIZE_NORMAL) {
                flag += System.Text.Encoding.UTF8.GetString(SET_SIZE_NORMAL);
            }
            if ((size & TEXT_SIZE_WIDE) == TEXT_SIZE_WIDE) {
                flag += System.Text.Encoding.UTF8.GetString(SET_SIZE_WIDE);
            }

            return flag;
        }

        private byte[] addHeader(int headerFeed) {
            byte[] header = {MULTI_LINE_FEED, (byte)headerFeed};

            return header;
        }        

        /// <summary>
        /// Wraps the text between the configuration's code-page bytes and SET_CODE_PAGE_DEFAULT,
        /// with the euro sign remapped. The UTF-8 encode and decode gives back the same string for
        /// well-formed text, so character 0x80 survives until iso8859Bytes turns it into a single
        /// byte.
        /// </summary>
        private String addText(String text) {
            String textOut = System.Text.Encoding.UTF8.GetString(printerConfiguration.codePage1252);

            String charInBetween = remapString(text);

            try {
                byte[] stringBytes = System.Text.Encoding.UTF8.GetBytes(charInBetween);
                textOut += System.Text.Encoding.UTF8.GetString(stringBytes);
            } catch (Exception) {
            }

            textOut += System.Text.Encoding.UTF8.GetString(SET_CODE_PAGE_DEFAULT); //resets the printer font to 437
            return textOut;
        }

        /// <summary>
        /// Replaces each euro sign with character 0x80, which ISO-8859-1 encodes as byte 0x80, the
        /// euro position in code page 1252; all other characters pass through unchanged.
        /// </summary>
        private String remapString(String incomingString) {
            //this will support us to map € character to 80 character
            System.Text.StringBuilder incoming = new System.Text.StringBuilder();

            for (int i = 0; i < incomingString.Length; i++) {
                char character = incomingString[i];
                if (character == '€') {
                    character = (char)0x80;
                }

                incoming.Append(character);
            }

            return incoming.ToString();
        }
        /// <summary>
        /// The cast is unchecked, so products of 256 or more, reached from a height of about 1.66,
        /// do not fit in the byte.
        /// </summary>
        private byte calculateHeightData(double height) {
            return (byte)(height * HEIGHT_RATIO);
        }

        /// <summary>
        /// Converts the string to single-byte ISO-8859-1 by way of UTF-8. Control characters and
        /// 0x80 keep their byte values, while characters outside Latin-1 are replaced by the
        /// encoding's fallback character.
        /// </summary>
        private byte[] iso8859Bytes(string message) {
            System.Text.Encoding latinEncoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
            System.Text.Encoding unicode = System.Text.Encoding.UTF8;
            byte[] unicodeBytes = unicode.GetBytes(message);
            return System.Text.Encoding.Convert(unicode, latinEncoding, unicodeBytes);
        }

        /// <summary>
        /// A COGNITIVE printer on a mePOS USB or WiFi connection gets the short native form.
        /// Everything else gets ESC/POS GS ( k: store the data, then print the stored symbol. pL
        /// counts the data plus the three bytes 0x30 0x50 0x30 that follow it in the header, so 10
        /// data bytes give pL 13, sent as 0x0D, 0x00. The print command's length is fixed at 3.
        /// </summary>
        void calculatePDFBytes(byte[] data) { // calculate pdf417 data based on data length
            //will only work on mePOS, or if external printer is set to generic
            if (printerId == PrinterIDs.COGNITIVE && isMePOSInstance()) {
                byteArray.Add(new byte[] {0x1D, 0x6B, 0x0A });
                byteArray.Add(data);
            } else {
                int pL = data.Length + 3;
                byte parameterLo = (byte)(pL & 0xFF);
                byte parameterHi = (byte)((pL >> 8) & 0xFF);

                byte[] pdf417header = {0x1D, 0x28, 0x6B, parameterLo, parameterHi, 0x30, 0x50, 0x30 };
                byteArray.Add(pdf417header);
                byteArray.Add(data);
                byte[] pdf417tailer = { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x30, 0x51, 0x30 };
                byteArray.Add(pdf417tailer);
            }
        }

        /// <summary>
        /// True only for the USB and WIFI connection types; the GENERIC types return false.
        /// </summary>
        bool isMePOSInstance() {
            return mePOSConnectionType == MePOSConnectionType.USB || mePOSConnectionType == MePOSConnectionType.WIFI;
        }
    }
}
