using System;

namespace com.dorbeza.meposconnect {
    /// <summary>
    ///class StubPrinterCallback.  
    ///
    ///Use this class if you are not interested in monitoring the printer callbacks.
    /// </summary>
    public class StubPrinterCallback : MePOSPrinterCallback {

        /// <summary>
        /// All three callbacks do nothing, so events and errors reported through this instance are
        /// dropped.
        /// </summary>
        public void onPrinterStarted(MePOSConnectionType type, String ipAddress) {
        }

        public void onPrinterCompleted(MePOSConnectionType type, String ipAddress) {
        }

        public void onPrinterError(MePOSException exception) {
        }
    }
}
