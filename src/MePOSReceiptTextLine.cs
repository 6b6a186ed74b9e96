/*
 * Receipt line holding one text and three integer settings: style, size and position.
 */
namespace com.dorbeza.meposconnect
{
    public class MePOSReceiptTextLine : MePOSReceiptLine
    {
        /// <summary>
        /// text starts empty and the integers at 0; setText replaces all four at once, as the
        /// four-argument constructor does.
        /// </summary>
        public string text = "";
        public int style;
        public int size;
        public int position;

        public MePOSReceiptTextLine()
        {
            lineType = MePOSReceiptLineType.TEXT;
        }

        public MePOSReceiptTextLine(string text, int style, int size, int position)
        {
            lineType = MePOSReceiptLineType.TEXT;
            this.text = text;
            this.style = style;
            this.size = size;
            this.position = position;
        }

        public void setText(string text, int style, int size, int position)
        {
            this.text = text;
            this.style = style;
            this.size = size;
            this.position = position;
        }
    }
}
