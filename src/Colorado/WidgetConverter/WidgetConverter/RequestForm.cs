using System;
using System.Windows.Forms;


namespace Galnodex.Colorado {
	public class RequestForm : Form {
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private void InitializeComponent(bool multiline) {
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();

			this.label1.AutoSize = true;
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.MaximumSize = new System.Drawing.Size(480, 0);
			this.label1.Name = "label1";
			this.label1.Padding = new System.Windows.Forms.Padding(6);
			this.label1.TabIndex = 0;

			this.label2.AutoSize = true;
			this.label2.Dock = System.Windows.Forms.DockStyle.Top;
			this.label2.MaximumSize = new System.Drawing.Size(480, 0);
			this.label2.Name = "label2";
			this.label2.Padding = new System.Windows.Forms.Padding(6);
			this.label2.TabIndex = 1;

			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Multiline = multiline;
			this.textBox1.Name = "textBox1";
			this.textBox1.ScrollBars = multiline ? System.Windows.Forms.ScrollBars.Both : System.Windows.Forms.ScrollBars.None;
			this.textBox1.TabIndex = 2;
			this.textBox1.WordWrap = false;

			this.button1.Location = new System.Drawing.Point(326, 8);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 3;
			this.button1.Text = "OK";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);

			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(407, 8);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 4;
			this.button2.Text = "Cancel";
			this.button2.UseVisualStyleBackColor = true;

			this.panel1.Controls.Add(this.button1);
			this.panel1.Controls.Add(this.button2);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(492, 40);
			this.panel1.TabIndex = 5;

			if(!multiline) {
				this.AcceptButton = this.button1;
			}
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(492, multiline ? 360 : 200);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "RequestForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "WidgetConverter";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		internal bool abord = true;
		internal string returnvalue = string.Empty;
		public RequestForm(string text, string filename, string value) : this(text, filename, value, false) {
		}
		public RequestForm(string text, string filename, string value, bool multiline) {
			InitializeComponent(multiline);
			this.label1.Text = text;
			this.label2.Text = filename;
			this.label2.Visible = filename != string.Empty;
			this.textBox1.Text = value;
		}
		private void button1_Click(object sender, EventArgs e) {
			this.returnvalue = this.textBox1.Text;
			this.abord = false;
			this.Close();
		}
	}
}
