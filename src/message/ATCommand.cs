/*
 * Collects AT configuration lines for the network module in one StringBuilder. Each constructor or
 * add call appends one line of the form at+command=value followed by CR LF, so add("ver", "?")
 * yields "at+ver=?\r\n", and chained calls keep their order. build returns the joined text and
 * byteBuild returns its ASCII bytes. A separate flag, set only by asTimer, is read back through
 * isTimer.
 */
using System;
using System.Linq;
using System.Text;

namespace com.dorbeza.meposconnect.message {
    public class ATCommand {
        /// <summary>
        /// Holds every line appended so far and is never cleared, so build can be called repeatedly
        /// and returns the same text plus anything added since.
        /// </summary>
        StringBuilder sBuilder;
        /// <summary>
        /// False until asTimer sets it; nothing here clears it.
        /// </summary>
        bool timerFlag;

        private const String LINE_END = "\r\n";

        public const String CMD_VER = "ver";
        public const String CMD_NETMODE = "netmode";
        public const String CMD_WIFI_CONF = "wifi_conf";
        public const String CMD_WIFI_CHANNEL = "channel";
        public const String CMD_COUNTRY_CODE = "countrycode";
        public const String CMD_DHCP_CLIENT = "dhcpc";
        public const String CMD_NET_IP = "net_ip";
        public const String CMD_NET_DNS = "net_dns";
        public const String CMD_DHCP_SERVER = "dhcpd";
        public const String CMD_DHCPD_IP = "dhcpd_ip";
        public const String CMD_DHCPD_DNS = "dhcpd_dns";
        public const String CMD_DHCPD_TIME = "dhcpd_time";
        public const String CMD_REMOTE_IP = "remoteip";
        public const String CMD_REMOTE_PORT = "remoteport";
        public const String CMD_REMOTE_PROTOCOL = "remotepro";
        public const String CMD_MAC = "Get_MAC";
        public const String CMD_WIFI_CONN_STATE = "wifi_constate";
        public const String CMD_TIMEOUT = "timeout";
        public const String CMD_MODE = "mode";
        public const String CMD_UART = "uart";
        public const String CMD_UART_PACK_LEN = "uartpacklen";
        public const String CMD_UART_PACK_TIMEOUT = "uartpacktimeout";
        public const String CMD_NET_WAN_IP = "net_wanip";
        public const String CMD_NET_COMMIT = "net_commit";
        public const String CMD_OUT_TRANS = "out_trans";
        public const String CMD_RECON = "reconn";
        public const String CMD_RESTORE_DEFAULT = "default";
        public const String CMD_REBOOT = "reboot";
        public const String CMD_SAVE = "save";
        public const String CMD_WIFI_SCAN = "wifi_scan";

        public const String NETMODE_DEFAULT = "0";
        public const String NETMODE_ETHERNET_CLIENT = "1";
        public const String NETMODE_WIFI_CLIENT = "2";
        public const String NETMODE_AP = "3";

        public const String IP_AS_DHCP = "DHCP";

        public ATCommand() {
            sBuilder = new StringBuilder();
        }

        /// <summary>
        /// Starts the command with one line; the int overload formats its value with ToString, so 0
        /// becomes "0".
        /// </summary>
        public ATCommand(String command, String value): this() {
            sBuilder.Append(buildCommand(command, value));
        }

        public ATCommand(String command, int value): this() {
            sBuilder.Append(buildCommand(command, value.ToString()));
        }

        public ATCommand add(String command, String value) {
            sBuilder.Append(buildCommand(command, value));
            return this;
        }

        public ATCommand add(String command, int value) {
            return add(command, value.ToString());
        }

        /// <summary>
        /// Values are inserted exactly as given, with no quoting.
        /// </summary>
        String buildCommand(String command, String value) {
            return String.Format("at+{0}={1}" + LINE_END, command, value);
        }

        public String build() {
            return sBuilder.ToString();
        }

        /// <summary>
        /// Characters outside ASCII, for example in an SSID, become ? in the resulting bytes.
        /// </summary>
        public byte[] byteBuild() {
            return GetBytes(build());
        }

        public ATCommand asTimer() {
            timerFlag = true;
            return this;
        }

        public Boolean isTimer() {
            return this.timerFlag;
        }

        /// <summary>
        /// One ASCII byte per char, as the network module reads it: "at" becomes 61 74.
        /// </summary>
        byte[] GetBytes(String str) {
            return Encoding.ASCII.GetBytes(str);
        }
    }
}
