namespace com.dorbeza.meposconnect
{
    /// <summary>
    /// How the host reaches the printer: the hub over USB or Wi-Fi (framed), or a plain printer
    /// (raw bytes).
    /// </summary>
    public enum MePOSConnectionType
    {
        USB,
        WIFI,
        GENERIC_USB,
        GENERIC_WIFI
    }
}
