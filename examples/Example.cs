/*
 * Picks the link from the first argument, points non-USB links at a host and port, and builds a
 * receipt with a drawn logo, text, prices, a rule, a feed and a barcode. It prints the receipt
 * through MePOSPrinterController, passing itself as the callback that reports progress. For any
 * link but a plain network printer, it then drives two hub LEDs over the same connection.
 */
using com.dorbeza.meposconnect;
using com.dorbeza.meposconnect.connection;
using System;
using System.Drawing;
using System.Threading.Tasks;

// Prints one receipt and sets two LEDs of the hub: Example.exe wifi HOST [PORT] | usb | generic HOST [PORT]
public class Example : MePOSPrinterCallback
{
    public static void Main(string[] args)
    {
        // Wait blocks Main until the async work ends, and any failure inside run surfaces wrapped
        // in an AggregateException.
        run(args).Wait();
    }

    private static async Task run(string[] args)
    {
        // Any first argument other than "usb" or "generic" selects hub Wi-Fi, so "wifi" and
        // unknown words behave alike, while a missing argument throws.
        MePOSConnectionType type = args[0] == "usb" ? MePOSConnectionType.USB
            : args[0] == "generic" ? MePOSConnectionType.GENERIC_WIFI : MePOSConnectionType.WIFI;
        AbstractConnectionManager connection = await MePOSConnectionFactory.getInstance(type);
        if (type != MePOSConnectionType.USB)
        {
            connection.setConnectionIPAddress(args[1]);
            connection.setConnectionPort(args.Length > 2 ? int.Parse(args[2]) : 8080);
        }

        Bitmap logo = new Bitmap(64, 24);
        // The ellipse starts at x 20 and is 24 wide, so its centre at 32 sits mid-way across the
        // 64-pixel-wide white bitmap.
        using (Graphics g = Graphics.FromImage(logo))
        {
            g.Clear(Color.White);
            g.FillEllipse(Brushes.Black, 20, 0, 24, 24);
        }
        MePOSReceipt receipt = new MePOSReceipt();
        receipt.addLine(new MePOSReceiptImageLine(logo));
        receipt.addLine(new MePOSReceiptTextLine("Corner Shop", 1, 1, 1));
        receipt.addLine(new MePOSReceiptSingleCharLine('-'));
        receipt.addLine(new MePOSReceiptPriceLine("Coffee", 0, "2.50", 0));
        receipt.addLine(new MePOSReceiptPriceLine("Total", 1, "€2.50", 1));
        receipt.addLine(new MePOSReceiptFeedLine(1));
        receipt.addLine(new MePOSReceiptBarcodeLine(1, "RECEIPT42"));
        receipt.setCutType(1);

        MePOSPrinterController printer = new MePOSPrinterController(connection);
        Console.WriteLine("print: " + await printer.print(receipt, new Example()));

        // LEDs belong to the hub, so a plain network printer is not sent LED commands.
        if (type != MePOSConnectionType.GENERIC_WIFI)
        {
            MePOSLedController leds = new MePOSLedController(connection);
            Console.WriteLine("network LED: " + await leds.setDiagnosticLed(MePOSDiagnosticLEDS.LED_NETWORK, 2));
            Console.WriteLine("cosmetic LED: " + await leds.setCosmeticLedCol(4));
        }
    }

    public void onPrinterStarted(MePOSConnectionType type, string ipAddress)
    {
        Console.WriteLine("printer started (" + type + ", " + ipAddress + ")");
    }

    public void onPrinterCompleted(MePOSConnectionType type, string ipAddress)
    {
        Console.WriteLine("printer completed (" + type + ", " + ipAddress + ")");
    }

    public void onPrinterError(MePOSException exception)
    {
        Console.WriteLine("printer error: " + exception.Message);
    }
}
