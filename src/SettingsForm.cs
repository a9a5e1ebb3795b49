/*
 * Edits the stored application settings. The constructor copies each value of
 * Properties.Settings.Default into its control, OK writes every control back, saves and closes,
 * and Cancel just closes, so nothing typed is kept.
 */
using System;
using System.Windows.Forms;


namespace Galnodex.Colorado {
	public class SettingsForm : Form {
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.CheckBox checkBox2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown numericUpDown2;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown numericUpDown3;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// Width and height accept 0 to 10000 (NumericUpDown's default minimum is 0). The
		/// name-length box keeps the default maximum of 100 but has its minimum raised to 1.
		/// </summary>
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.numericUpDown2 = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.numericUpDown3 = new System.Windows.Forms.NumericUpDown();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();

			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "working directory:";

			this.textBox1.Location = new System.Drawing.Point(12, 30);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(380, 20);
			this.textBox1.TabIndex = 1;

			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 58);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "include directory:";

			this.textBox2.Location = new System.Drawing.Point(12, 76);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(380, 20);
			this.textBox2.TabIndex = 3;

			this.checkBox1.AutoSize = true;
			this.checkBox1.Location = new System.Drawing.Point(12, 106);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.TabIndex = 4;
			this.checkBox1.Text = "Wookie adaptation";
			this.checkBox1.UseVisualStyleBackColor = true;

			this.checkBox2.AutoSize = true;
			this.checkBox2.Location = new System.Drawing.Point(12, 130);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.TabIndex = 5;
			this.checkBox2.Text = "remove iGoogle analytics";
			this.checkBox2.UseVisualStyleBackColor = true;

			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 162);
			this.label3.Name = "label3";
			this.label3.TabIndex = 6;
			this.label3.Text = "default widget width:";

			this.numericUpDown1.Location = new System.Drawing.Point(272, 160);
			this.numericUpDown1.Maximum = new decimal(10000);
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new System.Drawing.Size(120, 20);
			this.numericUpDown1.TabIndex = 7;

			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 188);
			this.label4.Name = "label4";
			this.label4.TabIndex = 8;
			this.label4.Text = "default widget height:";

			this.numericUpDown2.Location = new System.Drawing.Point(272, 186);
			this.numericUpDown2.Maximum = new decimal(10000);
			this.numericUpDown2.Name = "numericUpDown2";
			this.numericUpDown2.Size = new System.Drawing.Size(120, 20);
			this.numericUpDown2.TabIndex = 9;

			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 214);
			this.label5.Name = "label5";
			this.label5.TabIndex = 10;
			this.label5.Text = "length of the working directory names:";

			this.numericUpDown3.Location = new System.Drawing.Point(272, 212);
			this.numericUpDown3.Minimum = new decimal(1);
			this.numericUpDown3.Name = "numericUpDown3";
			this.numericUpDown3.Size = new System.Drawing.Size(120, 20);
			this.numericUpDown3.TabIndex = 11;
			this.numericUpDown3.Value = new decimal(1);

			this.button1.Location = new System.Drawing.Point(236, 248);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 12;
			this.button1.Text = "OK";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);

			this.button2.Location = new System.Drawing.Point(317, 248);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 13;
			this.button2.Text = "Cancel";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);

			this.AcceptButton = this.button1;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(404, 283);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.numericUpDown3);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.numericUpDown2);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.numericUpDown1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.checkBox2);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label1);
			this.Name = "SettingsForm";
			this.Text = "settings";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		public SettingsForm() {
			InitializeComponent();
			Properties.Settings settings = Properties.Settings.Default;
			this.textBox1.Text = settings.WorkingDir;
			this.textBox2.Text = settings.IncludeDir;
			this.checkBox1.Checked = settings.WookieAdaptation;
			this.checkBox2.Checked = settings.RemoveIGAnalytics;
			// Setting Value outside Minimum..Maximum throws ArgumentOutOfRangeException. A stored
			// width or height above 10000, or a name length of 0 or over 100, therefore makes the
			// constructor fail.
			this.numericUpDown1.Value = settings.WidgetDefWidth;
			this.numericUpDown2.Value = settings.WidgetDefHeight;
			this.numericUpDown3.Value = settings.WorkDirNameLength;
		}
		private void button1_Click(object sender, EventArgs e) {
			Properties.Settings settings = Properties.Settings.Default;
			settings.WorkingDir = this.textBox1.Text;
			settings.IncludeDir = this.textBox2.Text;
			settings.WookieAdaptation = this.checkBox1.Checked;
			settings.RemoveIGAnalytics = this.checkBox2.Checked;
			// The boxes show no decimal places, and the cast to int drops any fraction left in
			// Value.
			settings.WidgetDefWidth = (int)this.numericUpDown1.Value;
			settings.WidgetDefHeight = (int)this.numericUpDown2.Value;
			settings.WorkDirNameLength = (int)this.numericUpDown3.Value;
			// Save persists the values for later runs. Without it the changes would live only in
			// the shared Settings.Default of this process.
			settings.Save();
			this.Close();
		}
		private void button2_Click(object sender, EventArgs e) {
			this.Close();
		}
	}
}
