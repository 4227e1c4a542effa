using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace fprwin {
	partial class FormMain {
		private IContainer components;
		private MainMenu mainMenu1;
		private Label label_code_page;
		private TextBox textBoxCP;
		private TextBox textBoxCaption;
		private Label label_caption;
		private CheckBox checkBoxErr;
		private TextBox textBoxOutFile;
		private Label label_out_file;
		private SaveFileDialog saveFileDialog1;
		private Button buttonBrowseOut;
		private Button buttonBrowseTest;
		private TextBox textBoxTest;
		private Label label_test;
		private Button buttonTest;
		private OpenFileDialog openFileDialog1;
		ComboBox comboBoxPort;
		Label label_serial;
	 
		private MenuItem menuItemSave;
		private MenuItem menuItemExit;
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.mainMenu1 = new MainMenu();
			this.menuItemSave = new MenuItem();
			this.menuItemExit = new MenuItem();
			//
			//mainMenu1
			//
			this.mainMenu1.MenuItems.Add(this.menuItemSave);
			this.mainMenu1.MenuItems.Add(this.menuItemExit);
			this.menuItemSave.Text = "Save";
			this.menuItemSave.Click+=new System.EventHandler(this.menuItemSave_Click);
			this.menuItemExit.Text = "Exit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			this.label_code_page = new System.Windows.Forms.Label();
			this.textBoxCP = new System.Windows.Forms.TextBox();
			this.textBoxCaption = new System.Windows.Forms.TextBox();
			this.label_caption = new System.Windows.Forms.Label();
			this.checkBoxErr = new System.Windows.Forms.CheckBox();
			this.textBoxOutFile = new System.Windows.Forms.TextBox();
			this.label_out_file = new System.Windows.Forms.Label();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.buttonBrowseOut = new System.Windows.Forms.Button();
			this.buttonBrowseTest = new System.Windows.Forms.Button();
			this.textBoxTest = new System.Windows.Forms.TextBox();
			this.label_test = new System.Windows.Forms.Label();
			this.buttonTest = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.comboBoxPort     = new System.Windows.Forms.ComboBox();
			this.label_serial = new System.Windows.Forms.Label();
			this.SuspendLayout();
            // 
            // label_code_page
            // 
			this.label_code_page.Location = new System.Drawing.Point(125, 10);
			this.label_code_page.Name = "label_code_page";
			this.label_code_page.Size = new System.Drawing.Size(100, 20);
			this.label_code_page.Text = "code_page";
            // 
            // textBoxCP
            // 
			this.textBoxCP.Location = new System.Drawing.Point(125, 33);
			this.textBoxCP.Name = "textBoxCP";
			this.textBoxCP.Size = new System.Drawing.Size(100, 21);
			this.textBoxCP.TabIndex = 1;
            // 
            // textBoxCaption
            // 
			this.textBoxCaption.Location = new System.Drawing.Point(3, 33);
			this.textBoxCaption.Name = "textBoxCaption";
			this.textBoxCaption.Size = new System.Drawing.Size(116, 21);
			this.textBoxCaption.TabIndex = 0;
			this.textBoxCaption.Text = "Fiscal Printer Error";
            // 
            // label_caption
            // 
			this.label_caption.Location = new System.Drawing.Point(3, 10);
			this.label_caption.Name = "label_caption";
			this.label_caption.Size = new System.Drawing.Size(116, 20);
			this.label_caption.Text = "window_caption";
            // 
            // checkBoxErr
            // 
			this.checkBoxErr.Location = new System.Drawing.Point(3, 60);
			this.checkBoxErr.Name = "checkBoxErr";
			this.checkBoxErr.Size = new System.Drawing.Size(222, 20);
			this.checkBoxErr.TabIndex = 2;
			this.checkBoxErr.Text = "show_error";
            // 
            // textBoxOutFile
            // 
			this.textBoxOutFile.Location = new System.Drawing.Point(3, 119);
			this.textBoxOutFile.Name = "textBoxOutFile";
			this.textBoxOutFile.Size = new System.Drawing.Size(189, 21);
			this.textBoxOutFile.TabIndex = 3;
			this.textBoxOutFile.Text = "rcpt_num.ini";
            // 
            // label_out_file
            // 
			this.label_out_file.Location = new System.Drawing.Point(3, 96);
			this.label_out_file.Name = "label_out_file";
			this.label_out_file.Size = new System.Drawing.Size(222, 20);
			this.label_out_file.Text = "receipt_number_file";
            // 
            // saveFileDialog1
            // 
			this.saveFileDialog1.Filter = "INI Files|*.ini|All Files|*.*";
            // 
            // buttonBrowseOut
            // 
			this.buttonBrowseOut.Location = new System.Drawing.Point(198, 120);
			this.buttonBrowseOut.Name = "buttonBrowseOut";
			this.buttonBrowseOut.Size = new System.Drawing.Size(27, 20);
			this.buttonBrowseOut.TabIndex = 4;
			this.buttonBrowseOut.Text = "...";
			this.buttonBrowseOut.Click += new System.EventHandler(this.buttonBrowseOut_Click);
            // 
            // buttonBrowseTest
            // 
			this.buttonBrowseTest.Location = new System.Drawing.Point(198, 189);
			this.buttonBrowseTest.Name = "buttonBrowseTest";
			this.buttonBrowseTest.Size = new System.Drawing.Size(27, 20);
			this.buttonBrowseTest.TabIndex = 6;
			this.buttonBrowseTest.Text = "...";
			this.buttonBrowseTest.Click += new System.EventHandler(this.buttonBrowseTest_Click);
            // 
            // textBoxTest
            // 
			this.textBoxTest.Location = new System.Drawing.Point(3, 188);
			this.textBoxTest.Name = "textBoxTest";
			this.textBoxTest.Size = new System.Drawing.Size(189, 21);
			this.textBoxTest.TabIndex = 5;
			this.textBoxTest.Text = "test.txt";
            // 
            // label_test
            // 
			this.label_test.Location = new System.Drawing.Point(3, 165);
			this.label_test.Name = "label_test";
			this.label_test.Size = new System.Drawing.Size(222, 20);
			this.label_test.Text = "test_file";
            // 
            // buttonTest
            // 
			this.buttonTest.Location = new System.Drawing.Point(3, 215);
			this.buttonTest.Name = "buttonTest";
			this.buttonTest.Size = new System.Drawing.Size(116, 20);
			this.buttonTest.TabIndex = 7;
			this.buttonTest.Text = "send_test";
			this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            //
            // openFileDialog1
            //
			this.openFileDialog1.Filter = "Text Files|*.txt|All Files|*.*";
            //
            // comboBoxPort
            //
			comboBoxPort.DropDownStyle = ComboBoxStyle.DropDown;
			comboBoxPort.Location = new Point(125,215);
			comboBoxPort.Name="comboBoxPort";
			comboBoxPort.Size = new Size(67,22);
			comboBoxPort.TabIndex = 8;
            //
            // label_serial
            //
            label_serial.Location = new Point(3,240);
			label_serial.Name="label_serial";
			label_serial.Size = new Size(222,20);
			label_serial.Text = "S/N";
			//
			// FormMain
			//
			AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			AutoScroll = true;
			ClientSize = new Size(240, 294);
			Controls.Add(this.label_serial);
			Controls.Add(this.comboBoxPort);
			Controls.Add(this.buttonTest);
			Controls.Add(this.buttonBrowseTest);
			Controls.Add(this.textBoxTest);
			Controls.Add(this.label_test);
			Controls.Add(this.buttonBrowseOut);
			Controls.Add(this.textBoxOutFile);
			Controls.Add(this.label_out_file);
			Controls.Add(this.checkBoxErr);
			Controls.Add(this.textBoxCaption);
			Controls.Add(this.label_caption);
			Controls.Add(this.textBoxCP);
			Controls.Add(this.label_code_page);
			Icon = ((Icon)(resources.GetObject("$this.Icon")));
			Location = new Point(0, 0);
			Menu = this.mainMenu1;
			Text = "[fprwin] Setup";
			WindowState = FormWindowState.Maximized;
			Name = "FormMain";
			this.ResumeLayout(false);
		}
	}
}
