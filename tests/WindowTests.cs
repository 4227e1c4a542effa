using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace fprwin.Tests
{
	// These create the setup window in the test process: they need a display (Xvfb).
	public class WindowTests
	{
		/// <summary>
		/// {0} takes the language; the comment and blank lines let the save test check that they
		/// survive.
		/// </summary>
		const string Ini = "; settings\n[main]\ncode_page=866\nspeed=9600\nlanguage={0}\n\n[error]\ncaption=Printer error\nshow=1\n";

		static FormMain Open(string language)
		{
			// WriteIni clears Program.ini_data, so the new form reads this file and not a cached
			// one.
			Fiscal.WriteIni(string.Format(Ini, language));
			var form = new FormMain();
			form.Show();
			return form;
		}

		static string Text(Form form, string name)
		{
			return form.Controls[name].Text;
		}

		[Fact]
		public void ShowsSettingsInTheChosenLanguage()
		{
			using (FormMain form = Open("bg"))
			{
				Assert.Equal("866", Text(form, "textBoxCP"));
				Assert.Equal("Printer error", Text(form, "textBoxCaption"));
				Assert.True(((CheckBox)form.Controls["checkBoxErr"]).Checked);
				// The ini has no [log] section, so this is the default name the form shows.
				Assert.Equal("rcpt_num.ini", Text(form, "textBoxOutFile"));
				Assert.Equal("Кодова страница", Text(form, "label_code_page"));
				Assert.Equal("Запис", form.Menu.MenuItems[0].Text);
				Assert.Equal("Изход", form.Menu.MenuItems[1].Text);
			}
			using (FormMain form = Open("de"))
			{
				Assert.Equal("Code page", Text(form, "label_code_page"));
				Assert.Equal("Send test", Text(form, "buttonTest"));
			}
		}

		[Fact]
		public void SaveWritesTheSettingsAndExitWritesNothing()
		{
			// No using here: the Save item itself disposes the form, as IsDisposed confirms.
			FormMain form = Open("en");
			form.Controls["textBoxCP"].Text = "1251";
			form.Controls["textBoxOutFile"].Text = "/tmp/number.ini";
			((CheckBox)form.Controls["checkBoxErr"]).Checked = false;
			form.Menu.MenuItems[0].PerformClick();
			Assert.True(form.IsDisposed);
			// Saving keeps comment, order and blank lines, writes show=0 for the unchecked box and
			// appends a [log] section.
			Assert.Equal(new[] { "; settings", "[main]", "code_page=1251", "speed=9600", "language=en", "",
				"[error]", "caption=Printer error", "show=0", "", "[log]", "file=/tmp/number.ini" },
				File.ReadAllLines(Program.file_cfg));

			form = Open("en");
			form.Controls["textBoxCP"].Text = "1252";
			form.Menu.MenuItems[1].PerformClick();
			Assert.True(form.IsDisposed);
			// Exit leaves the file identical to the template even though textBoxCP was edited.
			Assert.Equal(string.Format(Ini, "en"), File.ReadAllText(Program.file_cfg));
		}

		[Fact]
		public void SendTestPrintsAndRemembersTheTestFileAndPort()
		{
			string current = Directory.GetCurrentDirectory();
			using (var device = new Device(8, "CD5678"))
			{
				string receipt = Fiscal.WriteReceipt(device.Folder, Fiscal.Receipt);
				// COM8 is a link in the device folder, so the form must run there; the finally
				// restores the shared process directory.
				Directory.SetCurrentDirectory(device.Folder);
				try
				{
					using (FormMain form = Open("en"))
					{
						form.Controls["textBoxCP"].Text = "1251";
						form.Controls["textBoxTest"].Text = receipt;
						form.Controls["comboBoxPort"].Text = "COM8";
						// Null means the click opened no message box.
						Assert.Null(Fiscal.CloseMessageBox(() => ((Button)form.Controls["buttonTest"]).PerformClick()));
						Assert.Equal("CD5678", Text(form, "label_serial"));
					}
				}
				finally
				{
					Directory.SetCurrentDirectory(current);
				}
				Assert.Equal(Fiscal.Printed, device.Received());
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Normevio\Fprwin"))
				{
					Assert.Equal(receipt, key.GetValue("LastTest"));
					Assert.Equal("COM8", key.GetValue("Port"));
				}
				using (FormMain form = Open("en"))
				{
					Assert.Equal(receipt, Text(form, "textBoxTest"));
					Assert.Equal("COM8", Text(form, "comboBoxPort"));

					// A device path instead of COMn gives the "Invalid port or speed" box with the
					// ini's caption.
					form.Controls["comboBoxPort"].Text = "/dev/ttyS0";
					string[] box = Fiscal.CloseMessageBox(() => ((Button)form.Controls["buttonTest"]).PerformClick());
					Assert.Equal(new[] { "Printer error", "Invalid port or speed" }, box);
				}
			}
		}

		[Fact]
		public void FailingRunShowsTheTranslatedErrorBox()
		{
			Fiscal.WriteIni(string.Format(Ini, "bg"));
			int result = 0;
			// Calling the entry point with one argument returns 10, as the command-line run does,
			// and the box text follows language=bg.
			string[] box = Fiscal.CloseMessageBox(() => result = (int)typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "receipt.txt" } }));
			Assert.Equal(10, result);
			Assert.Equal("Printer error", box[0]);
			Assert.StartsWith("Грешен брой параметри.\n", box[1]);
		}
	}
}
