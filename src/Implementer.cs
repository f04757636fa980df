/*
 * Adds a "Development Tools" submenu to the SMath host through IPluginCustomRegion. The plugin
 * contributes no regions, context menu items, clipboard formats or drag-and-drop types; its only
 * entry points are the five menu actions. Four of those actions open a modal dialog. The fifth,
 * file recovery, reads a .sm file as plain text and cuts off a half-written last tag. It then
 * walks the element nesting with an XmlReader and a stack, patches five-digit colour codes, closes
 * the tags that were left open and writes the result to a copy beside the original.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using SMath.Control;
using SMath.Manager;

namespace DevelopmentTools {
	public class Implementer : IPluginCustomRegion {
		/// <summary>
		/// Set only by Initialize, so Dependences returns null if the host reads it before
		/// Initialize has run.
		/// </summary>
		private AssemblyInfo[] dependences;
		private DragAndDropFileType[] dragAndDropFileTypes;
		
		/// <summary>
		/// Builds one parent button whose children open the tools; each child is bound to a handler
		/// that receives a MenuButtonArgs.
		/// </summary>
		public MenuButton[] GetMenuItems(SessionProfile sessionProfile) {
			MenuButton menu = new MenuButton("Development Tools");
			menu.Behavior = MenuButtonBehavior.SubMenuSelect;
			menu.AppendChild("SMath file recovery", new ButtonAction(FileRecovery));
			menu.AppendChild("Math ⇨ Terms", new ButtonAction(MathConverter));
			menu.AppendChild("Math's visual debug", new ButtonAction(MathStructure));
			menu.AppendChild("Network analyzer", new ButtonAction(NetworkAnalyzer));
			menu.AppendChild("System informations", new ButtonAction(SystemInformations));
			return new MenuButton[]{menu};
		}
		
		/// <summary>
		/// Returning null means this plugin never creates a region of its own.
		/// </summary>
		public RegionBase CreateNew(SessionProfile sessionProfile) {
			return null;
		}
		
		public MenuButton[] GetContextMenuItems(MenuContext context) {
			return new MenuButton[0];
		}
		
		public string TagName {
			get {return "soapbubble";}
		}
		
		public DragAndDropFileType[] DragAndDropFileTypes {
			get {return dragAndDropFileTypes;}
		}
		
		public string[] SupportedClipboardFormats {
			get {return new string[0];}
		}
		
		/// <summary>
		/// Declares the SMath Studio assembly, version 0.98, as the only dependency and sets an
		/// empty drag-and-drop list.
		/// </summary>
		public void Initialize() {
			this.dependences = new AssemblyInfo[] {
				new AssemblyInfo("SMath Studio", new Version(0, 98), new Guid("a37cba83-b69c-4c71-9992-55ff666763bd"))
			};
			dragAndDropFileTypes = new DragAndDropFileType[0];
		}
		
		public AssemblyInfo[] Dependences {
			get {return dependences;}
		}
		
		public void Dispose() {}
		
		/// <summary>
		/// Each test failure shows a message box and leaves the file untouched; only a successful
		/// repair writes a new file.
		/// </summary>
		private void FileRecovery(MenuButtonArgs args) {
			MessageBox.Show("This tool is intended as a simple first-aid help.\n\nYou can help SMath to solve the issue by reporting it, including the original file, to the developper (e-mail) or the community (Bug Tracker System or Forum).", "INFO", MessageBoxButtons.OK, MessageBoxIcon.Information);
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = "sm";
			dlg.Filter = "SMath Files (*.sm)|*.sm";
			if (dlg.ShowDialog() == DialogResult.OK) {
				if (dlg.FileName.EndsWith(".sm", true, CultureInfo.InvariantCulture)) {
					if (File.Exists(dlg.FileName)) {
						string xml = File.ReadAllText(dlg.FileName);
						int endOfHeader = 0;
						if (xml.Length > 10) {
							// The search starts at index 10, which skips the opening of the XML
							// declaration. If "?>" is missing, IndexOf returns -1, so endOfHeader
							// becomes 1 and fails the check below.
							endOfHeader = xml.IndexOf("?>", 10, StringComparison.InvariantCulture) + 2;
						}
						if (endOfHeader > 1) {
							// PART 1: recognize new line character
							if (xml[endOfHeader] == '\n' || xml[endOfHeader] == '\r') {
								// Reads the line break straight after the declaration, for example
								// "\r\n". That break is then used to find the last line of the
								// file.
								string newLine = xml[endOfHeader].ToString();
								if (xml[endOfHeader + 1] == '\n' || xml[endOfHeader + 1] == '\r') {
									newLine += xml[endOfHeader + 1].ToString();
								}
								// PART 2: search for last ">" or its alternative
								int lastNewLineIndex = xml.LastIndexOf(newLine);
								// Takes the text after the last line break, skipping the
								// break found in PART 1, one or two characters.
								string lastLine = xml.Substring(lastNewLineIndex + newLine.Length);
								// Counts each bracket as the number of split pieces minus one. For
								// "</math><ab", '<' gives 2 and '>' gives 1, so the counts differ.
								int leftAngleCount = lastLine.Split('<').Length - 1;
								int rightAngleCount = lastLine.Split('>').Length - 1;
								// PART 3: if different counts -> truncating eventual wrong data
								if (leftAngleCount != rightAngleCount) {
									// Drops everything from the last '<' onward. In the
									// "</math><ab" example, only "</math>" is kept.
									xml = xml.Remove(xml.LastIndexOf('<'));
								}
								// PART 4: check and count open/closing tags
								Stack<string> openProps = new Stack<string>();
								bool settingsFound = false;
								// A truncated document makes the reader throw partway through. The
								// catch below swallows that exception, so the stack still holds
								// the elements open at the break, innermost on top.
								using (XmlReader xr = XmlReader.Create(new StringReader(xml))) {
									try {
										while (xr.Read()) {
											if (xr.IsStartElement()) {
												if (!xr.IsEmptyElement) {
													openProps.Push(xr.Name);
												}
											} else if (!string.IsNullOrEmpty(xr.Name)) {
												// A closing tag must match the innermost open
												// element. A mismatch means appending closers could
												// not produce valid nesting, so recovery stops.
												if (openProps.Peek() == xr.Name) {
													openProps.Pop();
													// Recovery needs a fully closed settings element. If
													// the break came before that element closed, the
													// file is rejected below.
													if (!settingsFound && xr.Name == "settings") {
														settingsFound = true;
													}
												} else {
													MessageBox.Show("Operation aborted: Found unexpected closing tag.\n\nPlease contact the developper or the community.", "What's wrong with you?", MessageBoxButtons.OK, MessageBoxIcon.Warning);
													args.CurrentRegions = new RegionBase[0];
													return;
												}
											}
										}
									} catch (Exception e) {
										// Shows the parser's message but goes on, because the
										// stack built so far is exactly what PART 6 uses.
										MessageBox.Show(e.Message, "XmlReader Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning);
									}
								}
								if (!settingsFound) {
									MessageBox.Show("Operation aborted: Not enough data to recover.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
									args.CurrentRegions = new RegionBase[0];
									return;
								}
								// PART 5: recovering corrupted color codes
								System.Text.RegularExpressions.Match corruptedColorMatch = System.Text.RegularExpressions.Regex.Match(xml, "color=\"#([0-9a-fA-F]{5})\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
								if (corruptedColorMatch.Success) {
									MessageBox.Show("Corrupted color codes found.", "WARNING", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								}
								// PART 6: append eventual missing closing tags
								if (openProps.Count > 0 || corruptedColorMatch.Success) {
									MessageBox.Show("Please wait while your SMath file is being restored.", "WARNING", MessageBoxButtons.OK, MessageBoxIcon.Warning);
									if (corruptedColorMatch.Success) {
										// The match test above ignores case, but these
										// replacements are case-sensitive and need a leading
										// space. Damaged " color" values become black "000000" and
										// damaged " bgColor" values become white "ffffff".
										xml = System.Text.RegularExpressions.Regex.Replace(xml, "(?<= color=\"#)[0-9a-fA-F]{5}(?=\")", "000000");
										xml = System.Text.RegularExpressions.Regex.Replace(xml, "(?<= bgColor=\"#)[0-9a-fA-F]{5}(?=\")", "ffffff");
									}
									StringBuilder buf = new StringBuilder(xml);
									while (openProps.Count > 0) {
										string propName = openProps.Pop();
										// Appends "]]>" first, which ends the CDATA section that a
										// cut-off writer element may still hold open.
										if (propName == "writer") {
											buf.Append("]]>");
										}
										buf.AppendFormat("</{0}>", propName);
									}
									try {
										// The name was already checked to end in ".sm", so Length
										// - 3 points at the dot. For example, "doc.sm" becomes
										// "doc_RECOVER.sm".
										string outputName = dlg.FileName.Insert(dlg.FileName.Length - 3, "_RECOVER");
										using (StreamWriter fs = File.CreateText(outputName)) {
											fs.Write(buf);
										}
										MessageBox.Show(string.Format("Output file saved as:\n{0}", outputName), "OPERATION COMPLETED", MessageBoxButtons.OK, MessageBoxIcon.Information);
										// Opens Explorer with the new file selected; this step is
										// skipped on other operating systems.
										if (GlobalProfile.OS == OSType.Windows) {
											System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + outputName + "\"");
										}
									} catch (Exception ex) {
										MessageBox.Show(string.Format("Operation failed.\n\n{0}", ex), "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
									}
									args.CurrentRegions = new RegionBase[0];
									return;
								}
								MessageBox.Show("XML structure not corrupted.\n\nContact the developper or the community if you can't open the file.", "OPERATION COMPLETED", MessageBoxButtons.OK, MessageBoxIcon.Information);
								args.CurrentRegions = new RegionBase[0];
								return;
							}
						}
						MessageBox.Show("Operation aborted: Not enough data to recover or wrong file type.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
					} else {
						MessageBox.Show("Operation aborted: File not found.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				} else {
					MessageBox.Show("Operation aborted: Invalid file name, uncompressed SMath files (*.sm) only.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			// Every exit path of these handlers sets CurrentRegions to an empty array.
			args.CurrentRegions = new RegionBase[0];
		}
		
		private void MathConverter(MenuButtonArgs args) {
			(new ConverterForm()).ShowDialog();
			args.CurrentRegions = new RegionBase[0];
		}
		
		private void MathStructure(MenuButtonArgs args) {
			(new StructureForm()).ShowDialog();
			args.CurrentRegions = new RegionBase[0];
		}
		
		private void NetworkAnalyzer(MenuButtonArgs args) {
			(new NetworkForm()).ShowDialog();
			args.CurrentRegions = new RegionBase[0];
		}
		
		private void SystemInformations(MenuButtonArgs args) {
			(new SysInfoForm(args.SessionProfile)).ShowDialog();
			args.CurrentRegions = new RegionBase[0];
		}
	}
}
