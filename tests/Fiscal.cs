using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share fprwin.ini beside fprwin.exe, the registry and the program's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace fprwin.Tests
{
	static class Fiscal
	{
		public static readonly string[] Receipt = {
			"KARAT",
			"*Хляб бял              Б       1.20      1.000",
			"+      5.00",
			"-     10.00",
			"PКасиер: Иван",
			"pБлагодарим Ви!",
			"TP          20.00",
			"R%",
			"S           1",
			"END KARAT" };

		// What the device receives for Receipt, in order.
		public static readonly string[] Printed = {
			"?", "a",
			"pХляб бял              Б       1.20      1.000",
			"m      5.00",
			"m     10.00",
			"t" + "Касиер: Иван".PadRight(22),
			"T" + "Благодарим Ви!".PadRight(39),
			"qP          20.00",
			"%",
			"s           1",
			"?", "z" };

		public static readonly string Stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Program.exe_path), "../../../../stubs"));

		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "fprwin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static void WriteIni(string text)
		{
			File.WriteAllText(Program.file_cfg, text);
			Program.ini_data = null;
		}

		public static string WriteReceipt(string folder, params string[] lines)
		{
			string file = Path.Combine(folder, "receipt.txt");
			File.WriteAllLines(file, lines, Encoding.GetEncoding(1251));
			return file;
		}

		// Runs the built program as its users do; the result is its exit code.
		public static int Run(string folder, params string[] args)
		{
			var start = new ProcessStartInfo("mono", "\"" + Program.exe_path + ".exe\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
			start.WorkingDirectory = folder;
			start.UseShellExecute = false;
			using (Process p = Process.Start(start))
			{
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		// Runs action and closes the first message box that it shows; returns its caption and text.
		public static string[] CloseMessageBox(Action action)
		{
			string[] box = null;
			var timer = new System.Windows.Forms.Timer { Interval = 200 };
			timer.Tick += (s, e) => {
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (f.GetType().Name != "MessageBoxForm")
						continue;
					timer.Stop();
					// Mono's message box keeps its text in this field.
					box = new[] { f.Text, (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f) };
					f.Close();
				}
			};
			timer.Start();
			try { action(); }
			finally { timer.Dispose(); }
			return box;
		}
	}

	// The device stand-in of stubs/, linked as COM<port> in its own folder.
	sealed class Device : IDisposable
	{
		public readonly string Folder = Fiscal.NewFolder();
		readonly Process process;

		public Device(int port, string serial, bool only02 = false)
		{
			var start = new ProcessStartInfo("python3", string.Format("\"{0}/fiscal_device.py\" --port {1} --serial {2}{3}", Fiscal.Stubs, port, serial, only02 ? " --only-02" : ""));
			start.WorkingDirectory = Folder;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.StandardOutputEncoding = Encoding.UTF8;
			process = Process.Start(start);
			for (int i = 0; i < 50 && !File.Exists(Path.Combine(Folder, "COM" + port)); i++)
				Thread.Sleep(100);
		}

		// Stops the device answering, as a device that hangs.
		public void Freeze()
		{
			Process.Start("kill", "-STOP " + process.Id).WaitForExit();
		}

		// Stops the device; returns the commands that it received.
		public string[] Received()
		{
			process.Kill();
			process.WaitForExit();
			return process.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill();
			process.Dispose();
		}
	}
}
