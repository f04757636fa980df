/*
 * Fills a read-only box with readings of the platform, runtime, processor and culture, plus the
 * decimal symbol and argument separator of the session profile it is given, one "Name: value" line
 * each.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using SMath.Manager;

namespace DevelopmentTools
{
	/// <summary>
	/// Dialog that reports the system, the runtime and the session's settings, one "Name: value"
	/// a line. The text can be selected and copied from the box.
	/// </summary>
	public class SysInfoForm : Form
	{
		private System.ComponentModel.IContainer components;
		private RichTextBox richTextBox1;
		
		public SysInfoForm(SessionProfile sessionProfile)
		{
			InitializeComponent();
			string[] lines = {
				string.Format("Operating system: {0}", Environment.OSVersion),
				string.Format("Host OS: {0}", GlobalProfile.OS),
				string.Format("Runtime version: {0}", Environment.Version),
				string.Format("64-bit operating system: {0}", Environment.Is64BitOperatingSystem),
				string.Format("64-bit process: {0}", Environment.Is64BitProcess),
				string.Format("Processor count: {0}", Environment.ProcessorCount),
				string.Format("Current culture: {0}", CultureInfo.CurrentCulture.DisplayName),
				string.Format("Decimal symbol: {0}", sessionProfile.DecimalSymbol),
				string.Format("Arguments separator: {0}", sessionProfile.ArgumentsSeparator)
			};
			// The lines are joined with Environment.NewLine, so there is no break after the last
			// one.
			richTextBox1.Text = string.Join(Environment.NewLine, lines);
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		void InitializeComponent()
		{
			this.richTextBox1 = new RichTextBox();
			this.SuspendLayout();
			// 
			// richTextBox1
			// 
			this.richTextBox1.Font = new Font("Courier New", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.richTextBox1.Location = new Point(8, 8);
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ReadOnly = true;
			this.richTextBox1.Size = new Size(432, 268);
			this.richTextBox1.TabIndex = 0;
			this.richTextBox1.Text = "";
			// 
			// SysInfoForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(448, 284);
			this.Controls.Add(this.richTextBox1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SysInfoForm";
			this.Text = "System informations";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
