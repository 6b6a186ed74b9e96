/*
 * Base of all receipt lines; each subclass constructor sets lineType to tell the kinds apart.
 */
namespace com.dorbeza.meposconnect
{
    public class MePOSReceiptLine
    {
        public MePOSReceiptLineType lineType;
    }
}
