namespace com.dorbeza.meposconnect
{
    /// <summary>
    /// What ResponseMatcher makes of each frame the hub sends back.
    /// </summary>
    public enum MePOSMessageResponse
    {
        PRINT_ACKNOWLEDGED,
        ERROR_PRINTER_NOT_OK,
        PRINTER_STATUS_OK,
        PRINTER_STATUS_NOT_READY,
        CASH_DRAWER_STATE_1,
        CASH_DRAWER_STATE_2,
        IO_CHANGE,
        UNKNOWN
    }
}
