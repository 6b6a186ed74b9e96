/*
 * Receipt line with a left text and a right text, each carrying its own style integer.
 */
namespace com.dorbeza.meposconnect
{
    public class MePOSReceiptPriceLine : MePOSReceiptLine
    {
        /// <summary>
        /// Texts start empty rather than null and styles start at 0; each setter replaces a text
        /// together with its style.
        /// </summary>
        public string leftText = "";
        public int leftStyle;
        public string rightText = "";
        public int rightStyle;
        public MePOSReceiptPriceLine()
        {
            lineType = MePOSReceiptLineType.PRICE;
        }

        public MePOSReceiptPriceLine(string leftText, int leftStyle, string rightText, int rightStyle)
        {
            lineType = MePOSReceiptLineType.PRICE;
            this.leftText = leftText;
            this.leftStyle = leftStyle;
            this.rightText = rightText;
            this.rightStyle = rightStyle;
        }

        public void setLeftText(string leftText, int style)
        {
            this.leftText = leftText;
            this.leftStyle = style;
        }

        public void setRightText(string rightText, int style)
        {
            this.rightText = rightText;
            this.rightStyle = style;
        }
    }
}
