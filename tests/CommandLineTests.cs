using System.IO;
using System.Linq;
using Xunit;

namespace fprwin.Tests
{
	public class CommandLineTests
	{
		[Fact]
		public void ChecksArgumentsAndFileBeforeTheDevice()
		{
			Fiscal.WriteIni("[main]\ncode_page=1251\n");
			string folder = Fiscal.NewFolder();
			string receipt = Fiscal.WriteReceipt(folder, Fiscal.Receipt);

			Assert.Equal(10, Fiscal.Run(folder, receipt, "0"));
			Assert.Equal(11, Fiscal.Run(folder, receipt, "0", "COM"));
			// A missing receipt file gives 30 although no device is on port 1, so the file is
			// checked first.
			Assert.Equal(30, Fiscal.Run(folder, Path.Combine(folder, "none.txt"), "0", "1"));
			// WriteReceipt rewrites the same receipt.txt, so the receipt path now holds these
			// lines.
			Fiscal.WriteReceipt(folder, "S           1", "END KARAT", "");
			Assert.Equal(31, Fiscal.Run(folder, receipt, "0", "1"));
			Fiscal.WriteReceipt(folder, "KARAT", "S           1", "");
			Assert.Equal(31, Fiscal.Run(folder, receipt, "0", "1"));
			Fiscal.WriteReceipt(folder, "ZEKA", "S          1", "END ZEKA");
			Assert.Equal(32, Fiscal.Run(folder, receipt, "0", "1"));
			Fiscal.WriteReceipt(folder, Fiscal.Receipt);
			// The valid receipt passes every check and fails with 22 only because nothing listens
			// on port 1.
			Assert.Equal(22, Fiscal.Run(folder, receipt, "0", "1"));
		}

		[Fact]
		public void PrintsReceiptAndLogsItsNumber()
		{
			using (var device = new Device(3, "AB1234"))
			{
				string log = Path.Combine(device.Folder, "rcpt_num.ini");
				Fiscal.WriteIni("[main]\ncode_page=1251\n\n[log]\nfile=" + log + "\n");
				string receipt = Fiscal.WriteReceipt(device.Folder, Fiscal.Receipt);

				// Both "0" and the device serial are accepted, and so is a port given as
				// "3:19200"; the log number goes 1 then 2.
				Assert.Equal(0, Fiscal.Run(device.Folder, receipt, "0", "3"));
				Assert.Equal("[check]\r\nnumber=1\r\n", File.ReadAllText(log));
				Assert.Equal(0, Fiscal.Run(device.Folder, receipt, "AB1234", "3:19200"));
				Assert.Equal("[check]\r\nnumber=2\r\n", File.ReadAllText(log));
				string[] received = device.Received();
				// The device saw two full copies of Printed, one per run.
				Assert.Equal(Fiscal.Printed, received.Take(Fiscal.Printed.Length));
				Assert.Equal(Fiscal.Printed, received.Skip(Fiscal.Printed.Length));
			}
		}

		[Fact]
		public void DeviceErrors()
		{
			using (var device = new Device(5, "AB1234"))
			{
				Fiscal.WriteIni("[main]\ncode_page=1251\n\n[log]\nfile=" + Path.Combine(device.Folder, "none", "rcpt_num.ini") + "\n");
				string receipt = Fiscal.WriteReceipt(device.Folder, Fiscal.Receipt);

				// A serial that differs from the device's gives 50, and the device received only
				// the first "?".
				Assert.Equal(50, Fiscal.Run(device.Folder, receipt, "XY9876", "5"));
				// The log folder "none" does not exist: the receipt is fully printed, yet the run
				// ends with 54.
				Assert.Equal(54, Fiscal.Run(device.Folder, receipt, "0", "5"));
				Assert.Equal(new[] { "?" }.Concat(Fiscal.Printed), device.Received());
			}
			using (var device = new Device(7, "AB1234"))
			{
				// Freeze suspends the stub, so the run gets no answer and returns 60.
				device.Freeze();
				Assert.Equal(60, Fiscal.Run(device.Folder, Fiscal.WriteReceipt(device.Folder, Fiscal.Receipt), "0", "7"));
			}
			using (var device = new Device(6, "AB1234", only02: true))
			{
				Fiscal.WriteIni("[main]\ncode_page=1251\n");
				Assert.Equal(0, Fiscal.Run(device.Folder, Fiscal.WriteReceipt(device.Folder, Fiscal.Receipt), "0", "6"));
				Assert.Equal(Fiscal.Printed, device.Received());
			}
		}
	}
}
