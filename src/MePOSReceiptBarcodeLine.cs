/*
 * Receipt line for a barcode, with its type, data, hri setting and height held in public fields.
 */
namespace com.dorbeza.meposconnect
{
    public class MePOSReceiptBarcodeLine : MePOSReceiptLine
    {
        public int type;
        public string data;
        public int hri = 2;
        /// <summary>
        /// Defaults to 54 / 154 ≈ 0.351; HEIGHT_RATIO is a compile-time constant, so declaring it
        /// below this field works.
        /// </summary>
        public double height = 54.0 / HEIGHT_RATIO;

        private const int HEIGHT_RATIO = 154;

        /// <summary>
        /// type stays 0 and data null until they are set.
        /// </summary>
        public MePOSReceiptBarcodeLine()
        {
            lineType = MePOSReceiptLineType.BARCODE;
        }

        public MePOSReceiptBarcodeLine(int type, string data)
        {
            lineType = MePOSReceiptLineType.BARCODE;
            this.type = type;
            this.data = data;
        }

        public void setType(int type)
        {
            this.type = type;
        }

        public void setData(string data)
        {
            this.data = data;
        }
    }
}
