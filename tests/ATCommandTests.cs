/*
 * Checks the exact text ATCommandBuilder produces: each connect builder gives its network lines
 * and then the shared SERVER tail, all as CRLF-ended at+ lines that build() joins into one string.
 * The expected strings show netmode 2 for Wi-Fi, 1 for Ethernet and 3 for an access point.
 */
using com.dorbeza.meposconnect.message;
using System.Text;
using Xunit;

namespace com.dorbeza.meposconnect.tests
{
    public class ATCommandTests
    {
        /// <summary>
        /// The tail that every connect sequence ends with, closing on net_commit=1.
        /// </summary>
        private const string SERVER = "at+remoteip=192.168.11.245\r\nat+remoteport=8080\r\nat+remotepro=tcp\r\nat+timeout=0\r\n"
            + "at+mode=server\r\nat+uart=115200,8,n,1\r\nat+uartpacklen=64\r\nat+uartpacktimeout=10\r\nat+net_commit=1\r\n";

        [Fact]
        public void onlyDhcpTurnsOnTheDhcpClientElseTheAddressIsStatic()
        {
            ATCommandBuilder builder = new ATCommandBuilder();

            // The "DHCP" argument gives dhcpc=1, and WPA2 appears lowercased in wifi_conf.
            Assert.Equal("at+netmode=2\r\nat+wifi_conf=Shop,wpa2,pw\r\nat+dhcpc=1\r\n" + SERVER,
                builder.buildConnectWiFi("Shop", "DHCP", null, "WPA2", "pw").build());
            // No DHCP client here: net_ip holds the address and mask that were passed, plus a
            // gateway the builder fills in itself.
            Assert.Equal("at+netmode=1\r\nat+dhcpc=0\r\nat+net_ip=10.0.0.5,255.255.255.0,192.168.11.1\r\n" + SERVER,
                builder.buildConnectEthernet("10.0.0.5", "255.255.255.0").build());
        }

        [Fact]
        public void anAccessPointServesItsOwnNetwork()
        {
            // The access point runs its own DHCP server, and its own net_ip address is the one the
            // dhcpd lines give clients as gateway and first DNS.
            Assert.Equal("at+netmode=3\r\nat+wifi_conf=Hub,wpa2,pw\r\nat+dhcpd=1\r\n"
                    + "at+dhcpd_ip=192.168.16.100,192.168.16.200,255.255.255.0,192.168.16.254\r\n"
                    + "at+dhcpd_dns=192.168.16.254,8.8.8.8\r\nat+dhcpd_time=86400\r\n"
                    + "at+net_ip=192.168.16.254,255.255.255.0,192.168.16.254\r\nat+net_dns=192.168.16.254,8.8.8.8\r\n" + SERVER,
                new ATCommandBuilder().buildConnectAccessPoint("Hub", "WPA2", "pw").build());
        }

        [Fact]
        public void aCommandIsSentAsItsAsciiText()
        {
            Assert.Equal(Encoding.ASCII.GetBytes("at+ver=?\r\n"), new ATCommandBuilder().buildGetRouterFirmware().byteBuild());
        }
    }
}
