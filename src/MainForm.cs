/*
 * Windows Forms main window. The user picks or types a file path, chooses single, batch or detect
 * mode, and starts a conversion through ConvertPrepare; the settings button opens SettingsForm.
 * The path field is shared between the browse and convert handlers, and convert reads it again
 * from the text box before running.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Net.Cache;
using HtmlAgilityPack;
using Ionic.Zip;


namespace Galnodex.Colorado {
	public class MainForm : Form {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.RadioButton radioButton3;
		private System.Windows.Forms.Label label2;
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.button1 = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.radioButton3 = new System.Windows.Forms.RadioButton();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();

			this.button1.Location = new System.Drawing.Point(12, 107);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 0;
			this.button1.Text = "file explorer";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);

			this.textBox1.Location = new System.Drawing.Point(12, 58);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(280, 20);
			this.textBox1.TabIndex = 1;

			this.button2.Location = new System.Drawing.Point(217, 107);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 2;
			this.button2.Text = "convert";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);

			this.button3.Location = new System.Drawing.Point(12, 164);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(75, 23);
			this.button3.TabIndex = 3;
			this.button3.Text = "settings";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);

			this.label1.Location = new System.Drawing.Point(12, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(280, 42);
			this.label1.TabIndex = 4;
			this.label1.Text = "Please choose a widget for the single widget conversion or a config file for the" +
				" batch mode:\r\n(supported widget formats: Opera, iGoogle, UWA)";

			this.radioButton1.AutoSize = true;
			this.radioButton1.Location = new System.Drawing.Point(55, 84);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(86, 17);
			this.radioButton1.TabIndex = 5;
			this.radioButton1.TabStop = true;
			this.radioButton1.Text = "single widget";
			this.radioButton1.UseVisualStyleBackColor = true;

			this.radioButton2.AutoSize = true;
			this.radioButton2.Location = new System.Drawing.Point(147, 84);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(52, 17);
			this.radioButton2.TabIndex = 6;
			this.radioButton2.TabStop = true;
			this.radioButton2.Text = "batch";
			this.radioButton2.UseVisualStyleBackColor = true;

			this.radioButton3.AutoSize = true;
			this.radioButton3.Location = new System.Drawing.Point(205, 84);
			this.radioButton3.Name = "radioButton3";
			this.radioButton3.Size = new System.Drawing.Size(55, 17);
			this.radioButton3.TabIndex = 7;
			this.radioButton3.TabStop = true;
			this.radioButton3.Text = "detect";
			this.radioButton3.UseVisualStyleBackColor = true;

			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 86);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(37, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "Mode:";

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(313, 199);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.radioButton3);
			this.Controls.Add(this.radioButton2);
			this.Controls.Add(this.radioButton1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.button1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MainForm";
			this.Text = "WidgetConverter";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		private string path = string.Empty;
		public MainForm() {
			InitializeComponent();
			// Detect mode is the default, so exactly one radio button is set when the window
			// opens.
			this.radioButton3.Checked = true;
		}
		private void button1_Click(object sender, EventArgs e) {
			OpenFileDialog ofd = new OpenFileDialog();
			// The file dialog filter follows the selected mode; detect offers widget and config
			// types together.
			if(this.radioButton1.Checked) {
				ofd.Filter = "widget files (*.wgt, *.xml, *.html)|*.wgt;*.xml;*.html|All files (*.*)|*.*";
			}
			if(this.radioButton2.Checked) {
				ofd.Filter = "config files (*.txt)|*.txt|All files (*.*)|*.*";
			}
			if(this.radioButton3.Checked) {
				ofd.Filter = "widget and config files (*.wgt, *.xml, *.html, *.txt)|*.wgt;*.xml;*.html;*.txt|"+
					"widget files (*.wgt, *.xml, *.html)|*.wgt;*.xml;*.html|config files (*.txt)|*.txt|All files (*.*)|*.*";
			}
			if(ofd.ShowDialog() == DialogResult.OK) {
				this.path = ofd.FileName;
				this.textBox1.Text = path;
			}
		}
		private void button2_Click(object sender, EventArgs e) {
			// Reading the text box again means a path typed by hand replaces the one picked in the
			// dialog. Forward slashes are turned into the platform separator.
			this.path = this.textBox1.Text;
			this.path = this.path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
			try  {
				this.prepareAndConvert();
			}
		    catch(Exception ex) {
		        MessageBox.Show(ex.Message);
		    }
		}
		private void button3_Click(object sender, EventArgs e) {
			SettingsForm sf = new SettingsForm();
			// Opens without blocking, so several settings windows can be open at once.
			sf.Show();
		}
		private void prepareAndConvert() {
			if(File.Exists(this.path)) {
				ConvertPrepare cp = new ConvertPrepare(this.path);
				if(this.radioButton3.Checked) {
					// Looks at the text after the last dot, ignoring case. "list.TXT" runs batch
					// mode, while "clock.wgt" or a name with no dot runs single mode.
					if(path.Split('.')[path.Split('.').Length-1].ToLower() == "txt") {
						cp.readMultipleConfig();
					}
					else {
						cp.prepareAndConvertSingle();
					}
				}
				if(this.radioButton2.Checked) {
					cp.readMultipleConfig();
				}
				if(this.radioButton1.Checked) {
					cp.prepareAndConvertSingle();
				}
				
			}
			else {
				MessageBox.Show(this.path + " is not a valid file");
			}
		}
	}
}
