/*
 * Shows a prompt above a read-only drop-down of the caller's options. OK stores the chosen option
 * in returnvalue and closes the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace Galnodex.Colorado {
	public class DropDownForm : Form {
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Button button1;
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();

			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(280, 42);
			this.label1.TabIndex = 0;

			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new System.Drawing.Point(12, 54);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(280, 21);
			this.comboBox1.TabIndex = 1;

			this.button1.Location = new System.Drawing.Point(217, 87);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "OK";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);

			this.AcceptButton = this.button1;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(304, 122);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.label1);
			this.Name = "DropDownForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "WidgetConverter";
			this.ResumeLayout(false);
		}
		internal string returnvalue = string.Empty;
		public DropDownForm(string text, List<string> options) {
			InitializeComponent();
			this.label1.Text = text;
			this.comboBox1.Items.AddRange(options.ToArray());
			// An empty options list throws at this index. Otherwise returnvalue starts as the
			// first option, so closing without OK still yields it.
			this.comboBox1.SelectedIndex = 0;
			this.returnvalue = options[0];
		}
		private void button1_Click(object sender, EventArgs e) {
			this.returnvalue = (string)this.comboBox1.SelectedItem;
			this.Close();
		}
	}
}
