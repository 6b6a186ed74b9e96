/*
 * Receipt line asking for a number of feed lines; lines stays 0 unless it is given to the
 * constructor or setLines.
 */
namespace com.dorbeza.meposconnect
{
    public class MePOSReceiptFeedLine : MePOSReceiptLine
    {
        public int lines;

        public MePOSReceiptFeedLine()
        {
            lineType = MePOSReceiptLineType.FEED;
        }

        public MePOSReceiptFeedLine(int lines)
        {
            lineType = MePOSReceiptLineType.FEED;
            this.lines = lines;
        }

        public void setLines(int lines)
        {
            this.lines = lines;
        }
    }
}
