/*
 * Shows a modal dialog that checks whether a network is available and sends a test request to a
 * URI. A timer polls availability every five seconds and enables the test button only when a
 * network is present. The test fills the text box with a status report. Copy and save become
 * available once a real result is shown, and both use the same report text.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace DevelopmentTools
{
	public class NetworkForm : Form
	{
		private System.ComponentModel.IContainer components;
		private Button button3;
		private RichTextBox richTextBox1;
		private Button button1;
		private Button button2;
		private TextBox textBox2;
		private Label label2;
		private TextBox textBox1;
		private Label label1;
		
		public NetworkForm()
		{
			InitializeComponent();
			NetworkInterface.GetIsNetworkAvailable();
			button2.Enabled = false;
			button3.Enabled = false;
			textBox2.Text = "http://www.google.com";
			// The timer is disposed when the form closes, so it stops polling after the dialog is
			// gone.
			var networkAvailabilityTimer = new Timer {Interval = 5000, Enabled = true};
			networkAvailabilityTimer.Tick += NetworkAvailabilityTimerTick;
			FormClosed += (sender, e) => networkAvailabilityTimer.Dispose();
			// Runs a check at once, so the status is filled in before the first five-second tick.
			CheckNetworkAvailability();
		}
		
		void Button1Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(textBox2.Text) || ! Uri.IsWellFormedUriString(textBox2.Text, UriKind.Absolute)) {
				MessageBox.Show("URI not valid.");
				return;
			}
			string uriScheme = new Uri(textBox2.Text).Scheme;
			if (uriScheme == "") {
				MessageBox.Show("URI scheme needed (http, https or ftp).");
				return;
			}
			if (uriScheme != "http" && uriScheme != "https" && uriScheme != "ftp") {
				MessageBox.Show("URI scheme not valid.");
				return;
			}
			richTextBox1.Text = "Please wait, network test in progress...";
			// The request blocks the UI thread, so the wait text is painted now; otherwise it
			// would never appear.
			richTextBox1.Update();
			try {
				if (uriScheme == "ftp") {
					// An FTP server sends no HTTP headers: its status and banner are listed instead.
					using (var ftpWebResponse = (FtpWebResponse)WebRequest.Create(textBox2.Text).GetResponse()) {
						// TrimEnd removes a trailing line break, for example at the end of the
						// banner.
						richTextBox1.Text = string.Format("Response Status Code: {0}{1}Server: {2}", ftpWebResponse.StatusCode, Environment.NewLine, ftpWebResponse.BannerMessage).TrimEnd('\r', '\n');
					}
					return;
				}
				var httpWebRequest = (HttpWebRequest)WebRequest.Create(textBox2.Text);
				string infos = string.Empty;
				using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse()) {
					infos += string.Format("Response Status Code: {0}{1}", httpWebResponse.StatusCode, Environment.NewLine);
					infos += string.Format("Server: {0}{1}", httpWebResponse.Server, Environment.NewLine);
					infos += string.Format("Protocol: {0}{1}", httpWebResponse.ProtocolVersion, Environment.NewLine);
					infos += string.Format("Request Method: {0}{1}", httpWebResponse.Method, Environment.NewLine);
					infos += string.Format("====== HEADERS ======{0}", Environment.NewLine);
					foreach (string responseHeaderKey in httpWebResponse.Headers) {
						infos += string.Format("{0}: {1}{2}", responseHeaderKey, httpWebResponse.GetResponseHeader(responseHeaderKey), Environment.NewLine);
					}
					richTextBox1.Text = infos.TrimEnd('\r', '\n');
					httpWebResponse.Close();
				}
			} catch (Exception ex) {
				// Failed connections and, for HTTP, error status codes end up here as "Failed: "
				// plus the exception message.
				richTextBox1.Text = string.Format("Failed: {0}", ex.Message);
			}
		}
		
		void Button2Click(object sender, EventArgs e)
		{
			Clipboard.SetText(OutputInfos());
		}
		
		void Button3Click(object sender, EventArgs e)
		{
			using (var dlg = new SaveFileDialog()) {
				dlg.Filter = "Text files|*.txt";
				if (dlg.ShowDialog() == DialogResult.OK) {
					File.WriteAllText(dlg.FileName, OutputInfos());
				}
			}
		}
		
		void RichTextBox1TextChanged(object sender, EventArgs e)
		{
			// The wait text counts as no result, so copy and save stay disabled while a test runs.
			button2.Enabled = !string.IsNullOrEmpty(richTextBox1.Text) && !richTextBox1.Text.StartsWith("Please wait");
			button3.Enabled = button2.Enabled;
		}

		#region Helpers
		void NetworkAvailabilityTimerTick(object sender, EventArgs e)
		{
			CheckNetworkAvailability();
		}
		
		void CheckNetworkAvailability()
		{
			bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
			button1.Enabled = isNetworkAvailable;
			textBox1.Text = isNetworkAvailable ? "available" : "not available";
		}
		
		string OutputInfos()
		{
			return string.Format("Network: {0}{3}Target URI: {1}{3}{2}",
			                     textBox1.Text,
			                     textBox2.Text,
			                     richTextBox1.Text,
			                     Environment.NewLine);
		}
		#endregion
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Lays out the fixed-size dialog and wires the click and TextChanged handlers. The
		/// constructor depends on these controls existing, so this must run first.
		/// </summary>
		void InitializeComponent()
		{
			this.label1 = new Label();
			this.textBox1 = new TextBox();
			this.label2 = new Label();
			this.textBox2 = new TextBox();
			this.button2 = new Button();
			this.button1 = new Button();
			this.richTextBox1 = new RichTextBox();
			this.button3 = new Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new Size(100, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Network status";
			this.label1.TextAlign = ContentAlignment.MiddleLeft;
			this.label1.UseCompatibleTextRendering = true;
			// 
			// textBox1
			// 
			this.textBox1.Location = new Point(112, 8);
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new Size(328, 20);
			this.textBox1.TabIndex = 0;
			this.textBox1.TabStop = false;
			// 
			// label2
			// 
			this.label2.Location = new Point(8, 32);
			this.label2.Name = "label2";
			this.label2.Size = new Size(100, 20);
			this.label2.TabIndex = 0;
			this.label2.Text = "Target URI";
			this.label2.TextAlign = ContentAlignment.MiddleLeft;
			this.label2.UseCompatibleTextRendering = true;
			// 
			// textBox2
			// 
			this.textBox2.Location = new Point(112, 32);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new Size(328, 20);
			this.textBox2.TabIndex = 3;
			// 
			// button2
			// 
			this.button2.Location = new Point(4, 224);
			this.button2.Name = "button2";
			this.button2.Size = new Size(104, 24);
			this.button2.TabIndex = 1;
			this.button2.Text = "copy to clipboard";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new EventHandler(this.Button2Click);
			// 
			// button1
			// 
			this.button1.Location = new Point(4, 56);
			this.button1.Name = "button1";
			this.button1.Size = new Size(104, 24);
			this.button1.TabIndex = 0;
			this.button1.Text = "test";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler(this.Button1Click);
			// 
			// richTextBox1
			// 
			this.richTextBox1.Font = new Font("Courier New", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.richTextBox1.Location = new Point(112, 56);
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ReadOnly = true;
			this.richTextBox1.Size = new Size(328, 220);
			this.richTextBox1.TabIndex = 0;
			this.richTextBox1.TabStop = false;
			this.richTextBox1.Text = "";
			this.richTextBox1.TextChanged += new EventHandler(this.RichTextBox1TextChanged);
			// 
			// button3
			// 
			this.button3.Location = new Point(4, 252);
			this.button3.Name = "button3";
			this.button3.Size = new Size(104, 24);
			this.button3.TabIndex = 2;
			this.button3.Text = "save as...";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new EventHandler(this.Button3Click);
			// 
			// NetworkForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(448, 284);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.richTextBox1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBox1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NetworkForm";
			this.Text = "Network test";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
