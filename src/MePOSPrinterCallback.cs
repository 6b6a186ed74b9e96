using System;

namespace com.dorbeza.meposconnect
{
    /// <summary>
    /// Told when a receipt starts and completes printing, or when the queue gives it up.
    /// </summary>
    public interface MePOSPrinterCallback
    {
        void onPrinterStarted(MePOSConnectionType type, String ipAddress);

        void onPrinterCompleted(MePOSConnectionType type, String ipAddress);

        void onPrinterError(MePOSException exception);
    }
}
