/*
 * Checks UsbOperation against a temporary device folder: each test makes that folder the current
 * directory with a printer class subfolder, and files written under it are the device paths the
 * class finds, links, reads and writes. Tests link by path, list index or PID and VID, read at
 * most RevPackageLenght bytes, send data, do the same on an LPT file, and watch the ReadParam
 * event. Dispose puts the old directory back before deleting the folder.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// Each test works in its own folder of stand-in devices as the current directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace libUsbContorl.Tests
{
    public class UsbOperationTests : IDisposable
    {
        private const string PrinterClass = "{28d78fad-5a12-11d1-ae5b-0000f803a8c2}";
        private const string Printer = PrinterClass + "/usb#vid_0483&pid_5720#0001";
        private const string OtherPrinter = PrinterClass + "/usb#vid_1a86&pid_7584#0002";
        /// <summary>
        /// Field initializers run before the constructor body, so this keeps the directory from
        /// before the test switches it.
        /// </summary>
        private readonly string OldDirectory = Environment.CurrentDirectory;
        private readonly string DeviceFolder = Directory.CreateTempSubdirectory("devices").FullName;

        public UsbOperationTests()
        {
            Environment.CurrentDirectory = DeviceFolder;
            Directory.CreateDirectory(PrinterClass);
        }

        public void Dispose()
        {
            // Restoring first moves the process out of the folder before it is deleted with all
            // its files.
            Environment.CurrentDirectory = OldDirectory;
            Directory.Delete(DeviceFolder, true);
        }

        private static string ReadUsb(UsbOperation usb)
        {
            byte[] data = null;
            usb.ReadDataFmUSB(ref data);
            // Encoding.GetString throws on null, so these helpers rely on the read leaving a
            // non-null array, empty when nothing was read.
            return Encoding.ASCII.GetString(data);
        }

        private static string ReadLpt(UsbOperation usb)
        {
            byte[] data = null;
            usb.ReadDataFmLPT(ref data);
            return Encoding.ASCII.GetString(data);
        }

        [Fact]
        public void FindUSBPrinterListsOnlyTheUsbPrinterClass()
        {
            var usb = new UsbOperation(false);
            Directory.CreateDirectory("{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
            File.WriteAllText("{a5dcbf10-6530-11d2-901f-00c04fb951ed}/usb#vid_046d&pid_c52b#0003", "");
            // Only a file in a different class folder exists, so nothing is found and the count
            // stays zero.
            Assert.False(usb.FindUSBPrinter());
            Assert.Equal(0, usb.USBPortCount);

            File.WriteAllText(Printer, "");
            File.WriteAllText(OtherPrinter, "");
            Assert.True(usb.FindUSBPrinter());
            // Sorting makes the check independent of list order; Printer sorts first because
            // vid_0483 comes before vid_1a86.
            Assert.Equal(new[] { Printer, OtherPrinter }, usb.mCurrentDevicePath.OrderBy(p => p));
        }

        [Fact]
        public void LinkUSBLinksByPathIndexAndPidVid()
        {
            File.WriteAllText(Printer, "first");
            File.WriteAllText(OtherPrinter, "other");
            var usb = new UsbOperation(false);
            usb.FindUSBPrinter();

            Assert.True(usb.LinkUSB(Printer));
            Assert.Equal("first", ReadUsb(usb));
            // The index is looked up, not hard-coded, since the list order is not fixed.
            int index = usb.mCurrentDevicePath.IndexOf(OtherPrinter);
            Assert.True(usb.LinkUSB(index));
            Assert.Equal("other", ReadUsb(usb));
            // Arguments go PID then VID: 0x5720 and 0x0483 match the pid_5720 and vid_0483 in
            // Printer.
            Assert.True(usb.LinkUSB(0x5720, 0x0483));
            Assert.Equal("first", ReadUsb(usb));
            usb.CloseUSBPort();
        }

        [Fact]
        public void LinkUSBFailsForAnEmptyPathAnIndexPastTheListAnUnknownPidVidAndAMissingPath()
        {
            File.WriteAllText(Printer, "");
            var usb = new UsbOperation(false);
            usb.FindUSBPrinter();

            Assert.False(usb.LinkUSB(""));
            // Only one printer was found, so index 1 is past the end of the list.
            Assert.False(usb.LinkUSB(1));
            Assert.False(usb.LinkUSB(0x5720, 0x1a86));
            Assert.False(usb.LinkUSB(PrinterClass + "/usb#vid_0483&pid_5720#0009"));
            Assert.False(usb.USBState);
        }

        [Fact]
        public void SendData2USBWritesIntoTheDeviceOnlyWhenLinked()
        {
            File.WriteAllText(Printer, "");
            var usb = new UsbOperation(false);
            byte[] data = Encoding.ASCII.GetBytes("\x1b@print");

            Assert.False(usb.SendData2USB(data, data.Length));
            Assert.True(usb.LinkUSB(Printer));
            Assert.True(usb.SendData2USB(data, data.Length));
            usb.CloseUSBPort();
            // The written bytes are compared only after CloseUSBPort has released the device file.
            Assert.Equal(data, File.ReadAllBytes(Printer));
        }

        [Fact]
        public void ReadDataFmUSBReturnsAtMostOnePackageWhileLinked()
        {
            File.WriteAllText(Printer, "status:ready");
            var usb = new UsbOperation(false);
            // With a package length of 6, reading "status:ready" yields just its first six bytes,
            // "status".
            usb.RevPackageLenght = 6;

            Assert.Equal("", ReadUsb(usb));
            Assert.True(usb.LinkUSB(Printer));
            Assert.Equal("status", ReadUsb(usb));
            usb.CloseUSBPort();
            Assert.Equal("", ReadUsb(usb));
        }

        [Fact]
        public void LptPortLinksSendsReadsAndCloses()
        {
            File.WriteAllText("LPT1", "");
            var usb = new UsbOperation(false);

            Assert.False(usb.LinkLPT(""));
            Assert.False(usb.LinkLPT("LPT2"));
            Assert.False(usb.SendData2LPT("LPT1", new byte[] { 1 }));
            Assert.True(usb.LinkLPT("LPT1"));
            Assert.True(usb.SendData2LPT("LPT1", Encoding.ASCII.GetBytes("hello")));
            usb.CloseLptPort();
            Assert.False(usb.LptState);
            // After closing, a read gives an empty result even though the file now holds data.
            Assert.Equal("", ReadLpt(usb));
            Assert.Equal("hello", File.ReadAllText("LPT1"));

            // Relinking reads back the "hello" written before the close.
            Assert.True(usb.LinkLPT("LPT1"));
            Assert.Equal("hello", ReadLpt(usb));
            usb.CloseLptPort();
        }

        [Fact]
        public void ReadParamFiresFromTheReadingThreadWhileLinked()
        {
            File.WriteAllText(Printer, "");
            var usb = new UsbOperation();
            var received = new BlockingCollection<byte[]>();
            UsbOperation.ReadParamEventHandler handler = data => received.Add(data);
            UsbOperation.ReadParamEventHandler removed = data => received.Add(null);
            usb.ReadParam += removed;
            usb.ReadParam += handler;
            // Adding and then removing a second handler checks that -= takes out only that one;
            // Assert.Empty later shows no null arrived.
            usb.ReadParam -= removed;
            try
            {
                Assert.True(usb.LinkUSB(Printer));
                Assert.True(received.TryTake(out byte[] first, TimeSpan.FromSeconds(10)));
                // BitConverter.GetBytes(1) is the four bytes of the int 1 in the machine's byte
                // order.
                Assert.Equal(BitConverter.GetBytes(1), first);
                Assert.Empty(received);
                usb.CloseUSBPort();
                Assert.False(usb.USBState);
            }
            finally
            {
                // Detaching in finally runs even when an assertion fails.
                usb.ReadParam -= handler;
            }
        }
    }
}
