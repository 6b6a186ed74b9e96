/*
 * Picks a dot width, a column count and a code-page command from the printer model: COGNITIVE gets
 * 288 dots, 44 columns and final byte 8, while every other value, SEWOO and GENERIC included, gets
 * 255, 42 and 16.
 */
namespace com.dorbeza.meposconnect
{
    public class PrinterConfiguration
    {
        public int horizontalDots;
        public int receiptCols;
        public byte[] codePage1252;

        public PrinterConfiguration(PrinterIDs printerID)
        {
            switch (printerID)
            {
                case PrinterIDs.COGNITIVE:
                    horizontalDots = 288;
                    receiptCols = 44;
                    codePage1252 = new byte[] { ReceiptComposer.ESC_CHAR, (byte)'t', 8 };
                    break;
                default:
                    horizontalDots = 255;
                    receiptCols = 42;
                    codePage1252 = new byte[] { ReceiptComposer.ESC_CHAR, (byte)'t', 16 };
                    break;
            }
        }
    }
}
