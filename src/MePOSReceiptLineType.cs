/*
 * Six receipt line kinds: text, price, character, barcode, feed, image.
 */
namespace com.dorbeza.meposconnect
{
    public enum MePOSReceiptLineType
    {
        TEXT,
        PRICE,
        SINGLE_CHAR,
        BARCODE,
        FEED,
        IMAGE
    }
}
