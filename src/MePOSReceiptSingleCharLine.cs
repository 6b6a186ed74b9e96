/*
 * Receipt line carrying one character, which is '\0' after the parameterless constructor until
 * setChar is called.
 */
namespace com.dorbeza.meposconnect
{
    public class MePOSReceiptSingleCharLine : MePOSReceiptLine
    {
        public char chr;

        public MePOSReceiptSingleCharLine()
        {
            lineType = MePOSReceiptLineType.SINGLE_CHAR;
        }

        public MePOSReceiptSingleCharLine(char chr)
        {
            lineType = MePOSReceiptLineType.SINGLE_CHAR;
            this.chr = chr;
        }

        public void setChar(char chr)
        {
            this.chr = chr;
        }
    }
}
