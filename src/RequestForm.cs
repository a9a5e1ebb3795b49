/*
 * Asks for one line, or with multiline a scrollable block, under a prompt and a file name,
 * prefilled with a proposed value. OK copies the text to returnvalue and clears abord; any other
 * close leaves abord true.
 */
using System;
using System.Windows.Forms;


namespace Galnodex.Colorado {
	public class RequestForm : Form {
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// Everything below the box shifts by textHeight. The buttons sit at 147 + textHeight and
		/// the client height is 182 + textHeight, so single-line gives 167 and 202, multiline 347
		/// and 382. Enter triggers OK only in single-line mode.
		/// </summary>
		private void InitializeComponent(bool multiline) {
			int textHeight = multiline ? 200 : 20;
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();

			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(468, 104);
			this.label1.TabIndex = 0;

			this.label2.Location = new System.Drawing.Point(12, 116);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(468, 16);
			this.label2.TabIndex = 1;

			this.textBox1.Location = new System.Drawing.Point(12, 135);
			this.textBox1.Multiline = multiline;
			this.textBox1.Name = "textBox1";
			this.textBox1.ScrollBars = multiline ? System.Windows.Forms.ScrollBars.Both : System.Windows.Forms.ScrollBars.None;
			this.textBox1.Size = new System.Drawing.Size(468, textHeight);
			this.textBox1.TabIndex = 2;
			this.textBox1.WordWrap = false;

			this.button1.Location = new System.Drawing.Point(324, 147 + textHeight);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 3;
			this.button1.Text = "OK";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);

			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(405, 147 + textHeight);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 4;
			this.button2.Text = "Cancel";
			this.button2.UseVisualStyleBackColor = true;

			if(!multiline) {
				this.AcceptButton = this.button1;
			}
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(492, 182 + textHeight);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "RequestForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "WidgetConverter";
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
			this.textBox1.Text = value;
		}
		private void button1_Click(object sender, EventArgs e) {
			this.returnvalue = this.textBox1.Text;
			this.abord = false;
			this.Close();
		}
	}
}
