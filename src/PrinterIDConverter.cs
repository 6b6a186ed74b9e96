/*
 * Maps a printer model number to a PrinterIDs value: 0x20 to SEWOO, 0x24 to COGNITIVE, anything
 * else to GENERIC.
 */
namespace com.dorbeza.meposconnect
{
    public class PrinterIDConverter
    {
        public static PrinterIDs getForPrinterId(int printerID)
        {
            switch (printerID)
            {
                case 0x20:
                    return PrinterIDs.SEWOO;

                case 0x24:
                    return PrinterIDs.COGNITIVE;

                // Also covers the 0 that getPrinterId returns for a failed or malformed answer.
                default:
                    return PrinterIDs.GENERIC;
            }
        }
    }
}
