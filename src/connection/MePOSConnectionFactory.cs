/*
 * Chooses the connection manager for a requested type: USB, and any unlisted value, goes through
 * MePOSConnectionUsb.getInstance. WIFI and GENERIC_WIFI each get a new MePOSConnectionWiFi, the
 * latter tagged with its type through withType.
 */
using System.Threading.Tasks;

namespace com.dorbeza.meposconnect.connection {
    public class MePOSConnectionFactory {
        public static async Task<AbstractConnectionManager> getInstance(MePOSConnectionType type) {
            switch(type) {
                case MePOSConnectionType.USB:
                    return await MePOSConnectionUsb.getInstance();
                case MePOSConnectionType.WIFI:
                    return new MePOSConnectionWiFi();
                case MePOSConnectionType.GENERIC_WIFI:
                    return new MePOSConnectionWiFi().withType(MePOSConnectionType.GENERIC_WIFI);
                default:
                    return await MePOSConnectionUsb.getInstance();
            }
        }
    }
}
