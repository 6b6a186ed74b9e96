/*
 * Builds ready-made AT command sequences for the mePOS network module, and each method returns a
 * new ATCommand. Queries send the command with ? as the value. The three connect methods share one
 * order: network mode, the WiFi settings where used, addressing, a fixed remote endpoint and
 * protocol, timeout 0, server mode, UART settings and packing, and net_commit as the last line.
 */
using System;

namespace com.dorbeza.meposconnect.message {
    class ATCommandBuilder {
        public ATCommand buildGetNetMode() {
            ATCommand command = new ATCommand();
            command.add(ATCommand.CMD_NETMODE, "?");
            return command;
        }

        public ATCommand buildGetIPAddress() {
            ATCommand command = new ATCommand();
            command.add(ATCommand.CMD_NET_WAN_IP, "?");
            return command;
        }

        public ATCommand buildGetMACAddress() {
            ATCommand command = new ATCommand();
            command.add(ATCommand.CMD_MAC, "?");
            return command;
        }

        public ATCommand buildGetSSID() {
            ATCommand command = new ATCommand();
            command.add(ATCommand.CMD_WIFI_CONF, "?");
            return command;
        }

        public ATCommand buildGetRouterFirmware() {
            ATCommand command = new ATCommand();
            command.add(ATCommand.CMD_VER, "?");
            return command;
        }

        public ATCommand buildResetDefault() {
            ATCommand command = new ATCommand();
            command.add(ATCommand.CMD_RESTORE_DEFAULT, 1);
            return command;
        }


        /// <summary>
        /// Only the exact, case-sensitive string "DHCP" turns on the DHCP client; any other string
        /// is taken as a static address with the given netmask.
        /// </summary>
        public ATCommand buildConnectEthernet(String ipAddr, String netmask) {
            ATCommand command = new ATCommand();
            command.add(ATCommand.CMD_NETMODE, ATCommand.NETMODE_ETHERNET_CLIENT);
            if (ATCommand.IP_AS_DHCP.Equals(ipAddr)) {
                command.add(ATCommand.CMD_DHCP_CLIENT, 1);
            } else {
                command.add(ATCommand.CMD_DHCP_CLIENT, 0);
                command.add(ATCommand.CMD_NET_IP, buildNetIp(ipAddr, netmask));
            }
            // The remote IP, port and protocol are constants here, not parameters.
            command.add(ATCommand.CMD_REMOTE_IP, "192.168.11.245")
                    .add(ATCommand.CMD_REMOTE_PORT, "8080")
                    .add(ATCommand.CMD_REMOTE_PROTOCOL, "tcp");
            command.add(ATCommand.CMD_TIMEOUT, 0);
            command.add(ATCommand.CMD_MODE, "server");
            command.add(ATCommand.CMD_UART, buildDefaultUartConf())
                    .add(ATCommand.CMD_UART_PACK_LEN, 64)
                    .add(ATCommand.CMD_UART_PACK_TIMEOUT, 10);

            // net_commit is added last, so every setting above comes before it in the same
            // sequence.
            command.add(ATCommand.CMD_NET_COMMIT, 1);

            return command;
        }

        /// <summary>
        /// Same sequence as buildConnectEthernet, but with WiFi client mode and the
        /// ssid,encryption,password line added right after the mode.
        /// </summary>
        public ATCommand buildConnectWiFi(String ssid, String ipAddr, String netmask, String encryption, String password) {
            ATCommand command = new ATCommand();
            command.add(ATCommand.CMD_NETMODE, ATCommand.NETMODE_WIFI_CLIENT);
            command.add(ATCommand.CMD_WIFI_CONF, buildWifiCommandConfig(ssid, encryption, password));
            if (ATCommand.IP_AS_DHCP.Equals(ipAddr)) {
                command.add(ATCommand.CMD_DHCP_CLIENT, 1);
            } else {
                command.add(ATCommand.CMD_DHCP_CLIENT, 0);
                command.add(ATCommand.CMD_NET_IP, buildNetIp(ipAddr, netmask));
            }
            command.add(ATCommand.CMD_REMOTE_IP, "192.168.11.245")
                    .add(ATCommand.CMD_REMOTE_PORT, "8080")
                    .add(ATCommand.CMD_REMOTE_PROTOCOL, "tcp");
            command.add(ATCommand.CMD_TIMEOUT, 0);
            command.add(ATCommand.CMD_MODE, "server");
            command.add(ATCommand.CMD_UART, buildDefaultUartConf())
                    .add(ATCommand.CMD_UART_PACK_LEN, 64)
                    .add(ATCommand.CMD_UART_PACK_TIMEOUT, 10);

            command.add(ATCommand.CMD_NET_COMMIT, 1);

            return command;
        }

        /// <summary>
        /// Access-point mode takes no addressing from the caller: the DHCP server range, the lease
        /// value, the module address and the DNS are all fixed strings.
        /// </summary>
        public ATCommand buildConnectAccessPoint(String ssid, String encryption, String password) {
            ATCommand command = new ATCommand();
            command.add(ATCommand.CMD_NETMODE, ATCommand.NETMODE_AP);
            command.add(ATCommand.CMD_WIFI_CONF, buildWifiCommandConfig(ssid, encryption, password));
            command.add(ATCommand.CMD_DHCP_SERVER, 1);
            command.add(ATCommand.CMD_DHCPD_IP, "192.168.16.100,192.168.16.200,255.255.255.0,192.168.16.254")
                    .add(ATCommand.CMD_DHCPD_DNS, "192.168.16.254,8.8.8.8")
                    .add(ATCommand.CMD_DHCPD_TIME, "86400");
            command.add(ATCommand.CMD_NET_IP, "192.168.16.254,255.255.255.0,192.168.16.254");
            command.add(ATCommand.CMD_NET_DNS, "192.168.16.254,8.8.8.8");
            command.add(ATCommand.CMD_REMOTE_IP, "192.168.11.245")
                    .add(ATCommand.CMD_REMOTE_PORT, "8080")
                    .add(ATCommand.CMD_REMOTE_PROTOCOL, "tcp");
            command.add(ATCommand.CMD_TIMEOUT, 0);
            command.add(ATCommand.CMD_MODE, "server");
            command.add(ATCommand.CMD_UART, buildDefaultUartConf())
                    .add(ATCommand.CMD_UART_PACK_LEN, 64)
                    .add(ATCommand.CMD_UART_PACK_TIMEOUT, 10);

            command.add(ATCommand.CMD_NET_COMMIT, 1);

            return command;

        }

        public ATCommand buildExitAT() {
            ATCommand command = new ATCommand();
            command.add(ATCommand.CMD_OUT_TRANS, 0);
            return command;
        }

        public ATCommand buildRebootAT() {
            ATCommand command = new ATCommand();
            command.add(ATCommand.CMD_REBOOT, 1);
            return command;
        }

        /// <summary>
        /// The encryption is lower-cased, so "WPA2PSK" becomes "wpa2psk", and a null encryption
        /// throws NullReferenceException; the SSID and password are joined as given.
        /// </summary>
        String buildWifiCommandConfig(String ssid, String encryption, String password) {
            return ssid + "," + encryption.ToLowerInvariant() + "," + password;
        }

        /// <summary>
        /// The third field is a fixed gateway address that is not taken from the caller.
        /// </summary>
        String buildNetIp(String ipAddr, String netMask) {
            return ipAddr + "," + netMask + ",192.168.11.1";
        }

        /// <summary>
        /// 115200 baud, 8 data bits, no parity, 1 stop bit.
        /// </summary>
        String buildDefaultUartConf() {
            return "115200,8,n,1";
        }
    }
}
