/*
 * Loads setup values into the form, lets the user edit them, and saves them or runs a test. The
 * constructor reads the config INI with defaults (code page 1251), reads the last test file and
 * port from the current user's registry, and lists the serial ports found. prepare_save passes
 * control values to Program.UpdateProfileString. Save then writes each line of Program.ini_data to
 * the config file, and the test button runs Program.exec_args with the chosen file and port.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;


namespace fprwin
{
	/// <summary>
	/// The values are character codes: 'B' is 66 and 'R' is 82.
	/// </summary>
	public enum ecr_country : int {
		BG = (int)'B',
		RO = (int)'R'
	};
	public partial class FormMain : Form {
		public FormMain()
		{
			InitializeComponent();
			label_serial.Text = "";
			// The designer opens the form maximized, but on NT platforms it opens as a normal
			// window.
			if(System.Environment.OSVersion.Platform == PlatformID.Win32NT)
				this.WindowState = FormWindowState.Normal;
			Program.init_lang();
			_trans();
            // This one buffer is reused for both string reads, and its 500 capacity caps their
            // length. The current text box value is passed as the default.
            StringBuilder val = new StringBuilder(500);
			textBoxCP.Text = Program.GetPrivateProfileInt(Program.ini_main,Program.ini_cp,1251,Program.file_cfg).ToString();
			Program.GetPrivateProfileString(Program.ini_error,Program.ini_caption,textBoxCaption.Text,val,(uint)val.Capacity,Program.file_cfg);
			textBoxCaption.Text = val.ToString();
			// Any nonzero stored value checks the box.
			checkBoxErr.Checked = (0 != Program.GetPrivateProfileInt(Program.ini_error,Program.ini_show_error,0,Program.file_cfg));
			Program.GetPrivateProfileString(Program.ini_log,Program.ini_log_file,textBoxOutFile.Text,val,(uint)val.Capacity,Program.file_cfg);
			textBoxOutFile.Text = val.ToString();
			Object saved = Program.ReadRegistry(Registry.CurrentUser,Program.reg_base,Program.reg_test_file);
			// A missing or empty value keeps the default "test.txt".
			if(null!=saved && saved.ToString().Length>0)
			{
				textBoxTest.Text = saved.ToString();
			}
			foreach(string str in System.IO.Ports.SerialPort.GetPortNames())
			{
				comboBoxPort.Items.Add(str);
			}
			saved = Program.ReadRegistry(Registry.CurrentUser,Program.reg_base,Program.reg_port);
			// A saved port wins over the first detected one. With neither, the box stays empty.
			if(null!=saved && saved.ToString().Length>0)
			{
				comboBoxPort.Text = saved.ToString();
			}
			else if(comboBoxPort.Items.Count>0)
				comboBoxPort.SelectedIndex = 0;
		}
		void _trans()
		{
			label_caption.Text = Program.msg("window_caption");
			label_code_page.Text = Program.msg("code_page");
			label_out_file.Text = Program.msg("receipt_number_file");
			checkBoxErr.Text = Program.msg("show_error");
			label_test.Text = Program.msg("test_file");
			buttonTest.Text = Program.msg("send_test");
			menuItemExit.Text = Program.msg("exit");
			menuItemSave.Text = Program.msg("save");
		}
		void prepare_save()
		{
			Program.UpdateProfileString(Program.ini_main,Program.ini_cp,textBoxCP.Text);
			Program.UpdateProfileString(Program.ini_error,Program.ini_caption,textBoxCaption.Text);
			Program.UpdateProfileString(Program.ini_error,Program.ini_show_error,checkBoxErr.Checked ? 1 : 0);
			Program.UpdateProfileString(Program.ini_log,Program.ini_log_file,textBoxOutFile.Text);
		}

		void menuItemSave_Click(object sender, EventArgs e)
		{
			try
			{
				prepare_save();
				// Passing false overwrites the file instead of appending to it.
				using(System.IO.StreamWriter sw = new StreamWriter(Program.file_cfg,false,System.Text.Encoding.UTF8))
				{
					foreach(string str in Program.ini_data)
					{
					  sw.WriteLine(str);
					}
				}
				// The form closes only after the write succeeds. On an exception it shows the
				// message and stays open.
				this.Close();
			}
			catch(System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		void menuItemExit_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		void buttonBrowseOut_Click(object sender, System.EventArgs e)
		{
			saveFileDialog1.FileName = textBoxOutFile.Text;
			if(saveFileDialog1.ShowDialog()==DialogResult.OK)
			{
				textBoxOutFile.Text = saveFileDialog1.FileName;
			}
		}
		void buttonBrowseTest_Click(object sender, System.EventArgs e)
		{
			openFileDialog1.FileName = textBoxTest.Text;
			if(openFileDialog1.ShowDialog()==DialogResult.OK)
			{
				textBoxTest.Text = openFileDialog1.FileName;
			}
		}

		void buttonTest_Click(object sender, EventArgs e)
		{
			try {
				buttonTest.Enabled = false;
				comboBoxPort.Enabled = false;
				// DoEvents lets the disabled controls repaint before the blocking run, and finally
				// re-enables them.
				Application.DoEvents();
				prepare_save();
				// " COM3 " becomes "3".
				string port = comboBoxPort.Text.Trim().ToLower().Replace("com","");
				int error = Program.exec_args(new string[] { textBoxTest.Text, "0", port });
				// The registry is updated whenever exec_args returns, even with a nonzero error.
				Program.WriteRegistry(Registry.CurrentUser,Program.reg_base,Program.reg_test_file,textBoxTest.Text,RegistryValueKind.String);
				Program.WriteRegistry(Registry.CurrentUser,Program.reg_base,Program.reg_port,comboBoxPort.Text,RegistryValueKind.String);
				label_serial.Text = ecr.serial_num;
				if(error!=0)
					Program.show_err(error);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message,textBoxCaption.Text);
			} finally {
				buttonTest.Enabled = true;
				comboBoxPort.Enabled = true;
			}
		}
	}
}
