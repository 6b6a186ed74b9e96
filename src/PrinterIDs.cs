namespace com.dorbeza.meposconnect
{
    /// <summary>
    /// Printer models told apart by PrinterIDConverter.
    /// </summary>
    public enum PrinterIDs
    {
        SEWOO,
        COGNITIVE,
        GENERIC
    }
}
