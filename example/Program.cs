using System;
using System.Text;
using libUsbContorl;

// Usage: example [VID PID] text
// Links the USB printer with that VID and PID (hex), else the first one found,
// reads from it and sends it the text; then the same on LPT1.
namespace example
{
    class Program
    {
        static void Main(string[] args)
        {
            // The text is always the last argument, so it follows the VID and PID when those are
            // given; with no arguments "hello" is sent.
            string text = args.Length > 0 ? args[args.Length - 1] : "hello";
            byte[] data = Encoding.UTF8.GetBytes(text);
            byte[] read = null;
            var usb = new UsbOperation();

            Console.WriteLine("FindUSBPrinter: " + usb.FindUSBPrinter() + ", " + usb.USBPortCount + " printer(s)");
            foreach (string path in usb.mCurrentDevicePath)
                Console.WriteLine("  " + path);
            // LinkUSB takes the PID first and the VID second, so the arguments are swapped here;
            // with fewer than three arguments the first device in the list is linked.
            bool linked = args.Length >= 3
                ? usb.LinkUSB(Convert.ToInt32(args[1], 16), Convert.ToInt32(args[0], 16))
                : usb.LinkUSB(0);
            Console.WriteLine("LinkUSB: " + linked);
            usb.ReadDataFmUSB(ref read);
            Console.WriteLine("ReadDataFmUSB: \"" + Encoding.UTF8.GetString(read) + "\"");
            Console.WriteLine("SendData2USB: " + usb.SendData2USB(data, data.Length));
            usb.CloseUSBPort();

            Console.WriteLine("LinkLPT: " + usb.LinkLPT("LPT1"));
            // read is reused and is replaced by the LPT read.
            usb.ReadDataFmLPT(ref read);
            Console.WriteLine("ReadDataFmLPT: \"" + Encoding.UTF8.GetString(read) + "\"");
            Console.WriteLine("SendData2LPT: " + usb.SendData2LPT("LPT1", data));
            usb.CloseLptPort();
        }
    }
}
