/*
 * Named position numbers for the diagnostic LEDs; the values jump from 3 to 8.
 */
namespace com.dorbeza.meposconnect
{
    public class MePOSDiagnosticLEDS
    {
        public const int LED_POWER = 0;
        public const int LED_NETWORK = 1;
        public const int LED_TABLET = 2;
        public const int LED_PED = 3;
        public const int LED_PRINTER = 8;
        public const int LED_USB1 = 9;
        public const int LED_USB2 = 10;



    }
}
