/*
 * Receipt line wrapping a System.Drawing Bitmap; the parameterless constructor leaves image null.
 */
using System.Drawing;

namespace com.dorbeza.meposconnect
{
    public class MePOSReceiptImageLine : MePOSReceiptLine
    {
        /// <summary>
        /// protected internal, so code in this assembly reads the bitmap directly.
        /// </summary>
        protected internal Bitmap image;

        public MePOSReceiptImageLine()
        {
            lineType = MePOSReceiptLineType.IMAGE;
        }

        public MePOSReceiptImageLine(Bitmap image)
        {
            lineType = MePOSReceiptLineType.IMAGE;
            setImage(image);
        }

        public void setImage(Bitmap image)
        {
            this.image = image;
        }
    }
}
