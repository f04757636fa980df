/*
 * Runs each tool of the plug-in through Host.Pick, which opens the tool from its menu, hands the
 * tool's modal dialog to a lambda and returns the message boxes it answered, in order. Values are
 * read inside the lambda while the dialog is open and asserted after Pick returns. File recovery
 * works on worksheets written to fresh temporary folders, and the network analyzer is pointed at
 * HTTP and FTP servers that the tests start on loopback ports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using SMath.Manager;
using Xunit;

namespace DevelopmentTools.Tests
{
    public class ToolTests
    {
        [Fact]
        public void MenuOffersTheFiveTools()
        {
            var plugin = new Implementer();
            plugin.Initialize();
            MenuButton menu = plugin.GetMenuItems(new SessionProfile()).Single();

            Assert.Equal("Development Tools", menu.Text);
            Assert.Equal(new[] { "SMath file recovery", "Math ⇨ Terms", "Math's visual debug", "Network analyzer", "System informations" }, menu.Children.Select(child => child.Text));
        }

        [Fact]
        public void MathToTermsWritesTheCodeThatBuildsAnExpression()
        {
            string csharp = null, vb = null, brackets = null, afterRefusal = null;
            var messages = Host.Pick("Math ⇨ Terms", form => {
                // The parser yields the postfix order x, f, x, sin, 2, ^, x, 1, 2, max, +, ":"
                // checked below; the built-in sin and max are written through Functions, while f
                // is quoted as text.
                Host.Find<TextBox>(form, "textBox1").Text = "f(x):sin(x)^2+max(x,1,2)";
                Host.Click(form, "button1");
                csharp = Host.Find<RichTextBox>(form, "richTextBox1").Text;
                // Index 1 switches the output to the VB form asserted after the run.
                Host.Find<ComboBox>(form, "comboBox1").SelectedIndex = 1;
                Host.Click(form, "button1");
                vb = Host.Find<RichTextBox>(form, "richTextBox1").Text;
                Host.Find<TextBox>(form, "textBox1").Text = "(a+\"b\")*2";
                Host.Click(form, "button1");
                brackets = Host.Find<RichTextBox>(form, "richTextBox1").Text;
                // A keyword of the chosen language is no List name.
                Host.Find<TextBox>(form, "textBox2").Text = "Dim";
                // With the refused name, the box keeps the output of the previous expression, and
                // the refusal is the only message box of the whole run.
                Host.Find<TextBox>(form, "textBox1").Text = "a+b";
                Host.Click(form, "button1");
                afterRefusal = Host.Find<RichTextBox>(form, "richTextBox1").Text;
            });

            Assert.Equal(string.Join(Environment.NewLine,
                "List<Term> tList = new List<Term>();",
                "",
                "tList.Add(new Term(\"x\", TermType.Operand, 0));",
                "tList.Add(new Term(\"f\", TermType.Function, 1));",
                "tList.Add(new Term(\"x\", TermType.Operand, 0));",
                "tList.Add(new Term(Functions.Sin, TermType.Function, 1));",
                "tList.Add(new Term(\"2\", TermType.Operand, 0));",
                "tList.Add(new Term(Operators.Exponentiation, TermType.Operator, 2));",
                "tList.Add(new Term(\"x\", TermType.Operand, 0));",
                "tList.Add(new Term(\"1\", TermType.Operand, 0));",
                "tList.Add(new Term(\"2\", TermType.Operand, 0));",
                "tList.Add(new Term(Functions.Max, TermType.Function, 3));",
                "tList.Add(new Term(Operators.Composition, TermType.Operator, 2));",
                "tList.Add(new Term(Operators.Definition, TermType.Operator, 2));",
                "",
                "Term[] tArray = tList.ToArray();"), csharp);
            Assert.StartsWith("Dim tList As New List(Of Term)", vb);
            Assert.EndsWith("Dim tArray As Term() = tList.ToArray", vb);
            // VB doubles a quote within a string.
            Assert.Contains("tList.Add(new Term(\"\"\"b\"\"\", TermType.Operand, 0))", brackets);
            Assert.Contains("tList.Add(new Term(Brackets.LeftVisible, TermType.Bracket, 1))", brackets);
            Assert.Equal("Please choose a valid List name.", messages.Single().Value);
            Assert.Equal(brackets, afterRefusal);
        }

        [Fact]
        public void VisualDebugShowsTheTreeOfAnExpression()
        {
            string shown = null, afterError = null;
            var messages = Host.Pick("Math's visual debug", form => {
                var tree = Host.Find<TreeView>(form, "treeView1");
                // Parsed as f(x) ":" (sin(x)^2 + 1): ":" has the lowest precedence, so it becomes
                // the single root in the expected tree.
                Host.Find<TextBox>(form, "textBox1").Text = "f(x):sin(x)^2+1";
                Host.Click(form, "button1");
                shown = Describe(tree.Nodes);
                // The '(' at position 2 is never closed, so ToTerms throws "Unbalanced bracket:
                // '(' at position 2 is not closed." and the tree keeps the first expression.
                Host.Find<TextBox>(form, "textBox1").Text = "f(x:1";
                Host.Click(form, "button1");
                afterError = Describe(tree.Nodes);
            });

            Assert.Equal(": (Operator, 2)[f (Function, 1)[x (Operand, 0)] + (Operator, 2)[^ (Operator, 2)[sin (Function, 1)[x (Operand, 0)] 2 (Operand, 0)] 1 (Operand, 0)]]", shown);
            Assert.Contains("Unbalanced bracket", messages.Single().Value);
            Assert.Equal(shown, afterError);
        }

        [Fact]
        public void SystemInformationsReportsTheSessionSettings()
        {
            string report = null;
            // Separators that differ from the '\0' of a new SessionProfile show that the report
            // reads the profile it was handed.
            Host.Pick("System informations", form => report = Host.Find<RichTextBox>(form, "richTextBox1").Text,
                      profile: new SessionProfile { DecimalSymbol = ',', ArgumentsSeparator = ';' });

            // Splitting on '\n' and trimming '\r' makes this an exact whole-line match whatever
            // line break the box keeps; the next two checks look only for substrings.
            Assert.Contains("Operating system: " + Environment.OSVersion, report.Split('\n').Select(line => line.TrimEnd('\r')));
            Assert.Contains("Decimal symbol: ,", report);
            Assert.Contains("Arguments separator: ;", report);
        }

        private const string Header = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

        [Fact]
        public void FileRecoveryClosesACutWorksheet()
        {
            // The worksheet is cut off inside an "<inp" tag, so the XmlReader fails on it; the
            // recovered copy must still load as XML.
            string cut = Worksheet("cut.sm", Header + "\r\n<worksheet>\r\n  <settings>\r\n    <id>a</id>\r\n  </settings>\r\n  <regions>\r\n    <region id=\"0\"><math><e>a</e></math></region>\r\n    <region id=\"1\"><math><inp");

            var messages = Host.Pick("SMath file recovery", fileName: cut);

            Assert.Equal(new[] { "INFO", "XmlReader Exception", "WARNING", "OPERATION COMPLETED" }, messages.Select(message => message.Key));
            // XmlDocument.Load throws if the recovered file is not well-formed, so this line is
            // the check; cut.sm is recovered to cut_RECOVER.sm in the same folder.
            new XmlDocument().Load(Path.ChangeExtension(cut, null) + "_RECOVER.sm");
        }

        [Fact]
        public void FileRecoveryRepairsOnlyWhatNeedsIt()
        {
            // Already well-formed, so recovery ends without writing a _RECOVER.sm file.
            string intact = Worksheet("intact.sm", Header + "\n<worksheet>\n  <settings>\n    <id>a</id>\n  </settings>\n</worksheet>");
            Assert.Equal("OPERATION COMPLETED", Host.Pick("SMath file recovery", fileName: intact).Last().Key);
            Assert.False(File.Exists(Path.ChangeExtension(intact, null) + "_RECOVER.sm"));

            // Cut off like the first worksheet but with no settings element, which the tool treats
            // as too little to recover.
            string noSettings = Worksheet("nosettings.sm", Header + "\r\n<worksheet>\r\n  <regions>\r\n    <region id=\"0\"><math><inp");
            Assert.Equal(new KeyValuePair<string, string>("ERROR", "Operation aborted: Not enough data to recover."), Host.Pick("SMath file recovery", fileName: noSettings).Last());

            // Same content as intact.sm under a .txt name, refused on the extension alone.
            string text = Worksheet("text.txt", File.ReadAllText(intact));
            Assert.Equal(new KeyValuePair<string, string>("ERROR", "Operation aborted: Invalid file name, uncompressed SMath files (*.sm) only."), Host.Pick("SMath file recovery", fileName: text).Last());
        }

        private static string Worksheet(string name, string content)
        {
            // A fresh folder for each worksheet keeps one run's _RECOVER.sm files from being seen
            // by another; "N" formats the GUID as 32 digits without hyphens.
            string folder = Path.Combine(Path.GetTempPath(), "recovery-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void NetworkAnalyzerReportsALocalServer()
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            // Serves a single request and adds an X-Test header that the report must list.
            var server = new Thread(() => {
                HttpListenerContext context = listener.GetContext();
                context.Response.AddHeader("X-Test", "local");
                context.Response.Close();
            });
            server.Start();
            var ftp = new TcpListener(IPAddress.Loopback, 0);
            ftp.Start();
            var ftpServer = new Thread(() => {
                try {
                    ServeOneFile(ftp);
                } catch (SocketException) {
                    // No request came before the listener stopped.
                }
            });
            ftpServer.Start();
            string report = null, ftpReport = null;
            bool copy = false, save = false;
            // The finally waits up to five seconds for each server thread; ftp.Stop makes a
            // pending AcceptTcpClient throw SocketException, which the FTP thread catches.
            try {
                Host.Pick("Network analyzer", form => {
                    Host.Find<TextBox>(form, "textBox2").Text = string.Format("http://127.0.0.1:{0}/", port);
                    Host.Click(form, "button1");
                    report = Host.Find<RichTextBox>(form, "richTextBox1").Text;
                    copy = Host.Find<Button>(form, "button2").Enabled;
                    save = Host.Find<Button>(form, "button3").Enabled;
                    Host.Find<TextBox>(form, "textBox2").Text = string.Format("ftp://127.0.0.1:{0}/file.txt", ((IPEndPoint)ftp.LocalEndpoint).Port);
                    Host.Click(form, "button1");
                    ftpReport = Host.Find<RichTextBox>(form, "richTextBox1").Text;
                });
            } finally {
                server.Join(5000);
                listener.Close();
                ftp.Stop();
                ftpServer.Join(5000);
            }

            Assert.StartsWith("Response Status Code: OK", report);
            Assert.Contains("X-Test: local", report);
            Assert.True(copy && save);
            // Only the start of the FTP status line is fixed, and the greeting sent by
            // ServeOneFile must reach the report.
            Assert.StartsWith("Response Status Code: ", ftpReport);
            Assert.Contains("Server: 220 local FTP", ftpReport);
        }

        /// <summary>A local FTP server that greets, logs anyone in and sends one file.</summary>
        private static void ServeOneFile(TcpListener ftp)
        {
            // Opened for transfers only when the client sends PASV.
            var data = new TcpListener(IPAddress.Loopback, 0);
            using (TcpClient client = ftp.AcceptTcpClient())
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" }) {
                writer.WriteLine("220 local FTP");
                string command;
                // Reads one command per line until QUIT, or until the client closes the connection
                // and ReadLine returns null.
                while ((command = reader.ReadLine()) != null) {
                    string verb = command.Split(' ')[0];
                    if (verb == "USER") {
                        writer.WriteLine("331 Password");
                    } else if (verb == "PASS") {
                        writer.WriteLine("230 Logged in");
                    } else if (verb == "PWD") {
                        writer.WriteLine("257 \"/\"");
                    } else if (verb == "PASV") {
                        data.Start();
                        int port = ((IPEndPoint)data.LocalEndpoint).Port;
                        // The port goes out as two numbers, high byte then low: 50000 is sent as
                        // 195,80, since 195 × 256 + 80 = 50000.
                        writer.WriteLine("227 Passive (127,0,0,1,{0},{1})", port / 256, port % 256);
                    } else if (verb == "RETR") {
                        writer.WriteLine("150 Sending");
                        // Blocks until the client connects to the passive port, then sends a
                        // two-byte file and closes the transfer connection.
                        using (TcpClient transfer = data.AcceptTcpClient())
                            transfer.GetStream().Write(new byte[] { 65, 10 }, 0, 2);
                        writer.WriteLine("226 Sent");
                    } else if (verb == "QUIT") {
                        writer.WriteLine("221 Bye");
                        break;
                    } else {
                        // Every other command, such as TYPE, gets a plain 200 so the client goes
                        // on.
                        writer.WriteLine("200 OK");
                    }
                }
            }
            data.Stop();
        }

        [Fact]
        public void NetworkAnalyzerRefusesWhatItCantTest()
        {
            // FreePort's port is released before use, so nothing listens there and the request
            // fails.
            string closed = string.Format("http://127.0.0.1:{0}/", FreePort());
            string failure = null;
            var messages = Host.Pick("Network analyzer", form => {
                // Four inputs but three message boxes: the empty text and the malformed one each
                // give "URI not valid.", mailto gives "URI scheme not valid.", and the closed port
                // is reported in the text box instead.
                foreach (string uri in new[] { "", "not a uri", "mailto:someone@localhost", closed }) {
                    Host.Find<TextBox>(form, "textBox2").Text = uri;
                    Host.Click(form, "button1");
                }
                failure = Host.Find<RichTextBox>(form, "richTextBox1").Text;
            });

            Assert.Equal(new[] { "URI not valid.", "URI not valid.", "URI scheme not valid." }, messages.Select(message => message.Value));
            Assert.StartsWith("Failed: ", failure);
        }

        private static int FreePort()
        {
            // Binding port 0 lets the system choose a free port, and stopping the probe releases
            // it for the caller.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Writes each node's label, followed by its children in square brackets when it has any,
        /// with siblings separated by spaces; a lone leaf x gives "x (Operand, 0)".
        /// </summary>
        private static string Describe(TreeNodeCollection nodes)
        {
            return string.Join(" ", nodes.Cast<TreeNode>().Select(node => node.Nodes.Count == 0 ? node.Text : node.Text + "[" + Describe(node.Nodes) + "]"));
        }
    }
}
