/*
 * Builds a dialog that parses an SMath expression into terms and prints C# or VB.NET source that
 * rebuilds the same term sequence as a list and then an array. The constructor fills BuiltInTerms,
 * a lookup from term text to the constant expression to emit. Entries come first from the
 * profile's built-in functions, then from property names on SM.Functions, then from fixed
 * brackets, operators and symbols. Button1Click checks the two output names, converts the input
 * and writes one Add line per term. The text-changed handlers enable generation only when all
 * three inputs have content, and enable copying only when there is output.
 */
using System;
using System.Linq;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SM = SMath.Manager;

namespace DevelopmentTools
{
    public class ConverterForm : Form
    {
        private System.ComponentModel.IContainer components;
        private TextBox textBox3;
        private Label label3;
        private ComboBox comboBox1;
        private Label label4;
        private Button button2;
        private Label label2;
        private Label label1;
        private Button button1;
        private TextBox textBox1;
        private RichTextBox richTextBox1;
        private TextBox textBox2;
        /// <summary>
        /// Key is term text; the pair's Key is the source expression emitted in place of a quoted
        /// string, and its Value lists the argument counts for which that expression applies (-1 is
        /// treated as any count).
        /// </summary>
        public Dictionary<string, KeyValuePair<string, List<int>>> BuiltInTerms = new Dictionary<string, KeyValuePair<string, List<int>>>();
        
        public ConverterForm()
        {
            // Must run first: every control field below is null until InitializeComponent creates
            // it.
            InitializeComponent();
            
            comboBox1.SelectedIndex = 0;
            textBox2.Text = "tList";
            textBox3.Text = "tArray";
            button2.Enabled = false;

            // A function text can occur several times with different argument counts; later
            // occurrences append their count to the first entry's list rather than adding a new
            // key.
            foreach (var item in SM.GlobalProfile.BuiltInFunctions)
            {
                if (!BuiltInTerms.ContainsKey(item.Text))
                    BuiltInTerms.Add(item.Text, new KeyValuePair<string, List<int>>(string.Empty, new List<int>(new int[] { item.ArgsCount })));
                else
                {
                    var value = BuiltInTerms[item.Text];
                    // KeyValuePair is a struct, but Value is a List reference, so this Add changes
                    // the list stored in the dictionary.
                    value.Value.Add(item.ArgsCount);
                }
            }
            
            {
                // Each property is read statically; when its string value matches a collected
                // function text, the entry's Key becomes "Functions." plus the property name while
                // its count list is kept. A new pair is assigned because KeyValuePair cannot be
                // changed in place.
                foreach (var property in typeof(SM.Functions).GetProperties())
                {
                    string name = property.GetValue(null, null).ToString();
                    if (BuiltInTerms.ContainsKey(name))
                    {
                        BuiltInTerms[name] = new KeyValuePair<string, List<int>>("Functions." + property.Name, BuiltInTerms[name].Value);
                    }
                }
            }
            {
                // Dictionary.Add throws if the key already exists, so none of these symbols may
                // also appear as a built-in function text.
                BuiltInTerms.Add("{", new KeyValuePair<string, List<int>>("Brackets.LeftInvisible", new List<int>(new int[] { 1 })));    // Brackets
                BuiltInTerms.Add("(", new KeyValuePair<string, List<int>>("Brackets.LeftVisible", new List<int>(new int[] { 1 })));
                BuiltInTerms.Add("}", new KeyValuePair<string, List<int>>("Brackets.RightInvisible", new List<int>(new int[] { 1 })));
                BuiltInTerms.Add(")", new KeyValuePair<string, List<int>>("Brackets.RightVisible", new List<int>(new int[] { 1 })));

                BuiltInTerms.Add("&", new KeyValuePair<string, List<int>>("Operators.BooleanAnd", new List<int>(new int[] { 2 }))); // Operators
                BuiltInTerms.Add("≡", new KeyValuePair<string, List<int>>("Operators.BooleanEqual", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("<", new KeyValuePair<string, List<int>>("Operators.BooleanLess", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("≤", new KeyValuePair<string, List<int>>("Operators.BooleanLessOrEqual", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add(">", new KeyValuePair<string, List<int>>("Operators.BooleanMore", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("≥", new KeyValuePair<string, List<int>>("Operators.BooleanMoreOrEqual", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("¬", new KeyValuePair<string, List<int>>("Operators.BooleanNot", new List<int>(new int[] { 1 })));
                BuiltInTerms.Add("≠", new KeyValuePair<string, List<int>>("Operators.BooleanNotEqual", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("|", new KeyValuePair<string, List<int>>("Operators.BooleanOr", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("¤", new KeyValuePair<string, List<int>>("Operators.BooleanXor", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("break", new KeyValuePair<string, List<int>>("Operators.Break", new List<int>(new int[] { 0 })));
                BuiltInTerms.Add("+", new KeyValuePair<string, List<int>>("Operators.Composition", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("continue", new KeyValuePair<string, List<int>>("Operators.Continue", new List<int>(new int[] { 0 })));
                BuiltInTerms.Add(":", new KeyValuePair<string, List<int>>("Operators.Definition", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("/", new KeyValuePair<string, List<int>>("Operators.Division", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("$", new KeyValuePair<string, List<int>>("Operators.EmptyOperator", new List<int>(new int[] { 0 })));
                BuiltInTerms.Add("^", new KeyValuePair<string, List<int>>("Operators.Exponentiation", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("!", new KeyValuePair<string, List<int>>("Operators.Factorial", new List<int>(new int[] { 1 })));
                BuiltInTerms.Add("∓", new KeyValuePair<string, List<int>>("Operators.MinusPlus", new List<int>(new int[] { 1 })));
                BuiltInTerms.Add("*", new KeyValuePair<string, List<int>>("Operators.Multiplication", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("=", new KeyValuePair<string, List<int>>("Operators.NumericEqual", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("±", new KeyValuePair<string, List<int>>("Operators.PlusMinus", new List<int>(new int[] { 1 })));
                // Listing both 1 and 2 lets unary minus and binary subtraction both map to this
                // constant.
                BuiltInTerms.Add("-", new KeyValuePair<string, List<int>>("Operators.Subtraction", new List<int>(new int[] { 1, 2 })));
                BuiltInTerms.Add("@", new KeyValuePair<string, List<int>>("Operators.UnitOperator", new List<int>(new int[] { 1 })));
                BuiltInTerms.Add("†", new KeyValuePair<string, List<int>>("Operators.VectorMultiplication", new List<int>(new int[] { 2 })));
                BuiltInTerms.Add("#", new KeyValuePair<string, List<int>>("Symbols.EmptyOperand", new List<int>(new int[] { 0 })));   // Symbols
                BuiltInTerms.Add("∞", new KeyValuePair<string, List<int>>("Symbols.Infinity", new List<int>(new int[] { 0 })));
            }
        }
        
        void Button1Click(object sender, EventArgs e)
        {
            // Index 1 is "VB.NET" in the combo box; the provider is used only to validate the two
            // identifiers.
            var provider = CodeDomProvider.CreateProvider(comboBox1.SelectedIndex == 1 ? "VB" : "C#");
            
            if (!provider.IsValidIdentifier(textBox2.Text))
            {
                MessageBox.Show("Please choose a valid List name.");
                return;
            }
            
            if (!provider.IsValidIdentifier(textBox3.Text))
            {
                MessageBox.Show("Please choose a valid Term array name.");
                return;
            }
            
            // Only spaces are trimmed, and the trimmed text is written back, which raises
            // TextChanged and re-checks button1.
            textBox1.Text = textBox1.Text.Trim(' ');
            try
            {
                // Parse errors throw here and are reported by the catch below, leaving the
                // previous output unchanged.
                SMath.Manager.Term[] terms = SM.TermsConverter.ToTerms(textBox1.Text);
                
                string result = string.Empty;
                
                if (comboBox1.SelectedIndex == 1) // VB.Net
                {
                    result += string.Format("Dim {0} As New List(Of Term){1}", textBox2.Text, Environment.NewLine);
                    result += string.Format("{0}", Environment.NewLine);
                    
                    for (int i = 0; i < terms.Length; i++) {
                        // A constant is emitted only when the text is known and its count list
                        // holds this term's ArgsCount or -1. For example, "-" with ArgsCount 1
                        // becomes tList.Add(new Term(Operators.Subtraction, TermType.<type>, 1));
                        // any other term falls back to a quoted literal.
                        if (BuiltInTerms.ContainsKey(terms[i].Text) && (BuiltInTerms[terms[i].Text].Value.Contains(terms[i].ArgsCount) || BuiltInTerms[terms[i].Text].Value.Contains(-1)))
                            result += string.Format("{0}.Add(new Term({1}, TermType.{2}, {3})){4}", textBox2.Text, BuiltInTerms[terms[i].Text].Key, terms[i].Type, terms[i].ArgsCount, Environment.NewLine);
                        else
                            result += string.Format("{0}.Add(new Term(\"{1}\", TermType.{2}, {3})){4}", textBox2.Text, terms[i].Text.Replace("\"", "\"\""), terms[i].Type, terms[i].ArgsCount, Environment.NewLine);
                    }
                    result += string.Format("{0}", Environment.NewLine);
                    // VB's ToArray call needs no parentheses.
                    result += string.Format("Dim {0} As Term() = {1}.ToArray", textBox3.Text, textBox2.Text);
                }
                else    // C#
                {
                    result += string.Format("List<Term> {0} = new List<Term>();{1}", textBox2.Text, Environment.NewLine);
                    result += string.Format("{0}", Environment.NewLine);
                    
                    for (int i = 0; i < terms.Length; i++) {
                        // Same selection rule as the VB branch; only the statement syntax differs.
                        if (BuiltInTerms.ContainsKey(terms[i].Text) && (BuiltInTerms[terms[i].Text].Value.Contains(terms[i].ArgsCount) || BuiltInTerms[terms[i].Text].Value.Contains(-1)))
                            result += string.Format("{0}.Add(new Term({1}, TermType.{2}, {3}));{4}", textBox2.Text, BuiltInTerms[terms[i].Text].Key, terms[i].Type, terms[i].ArgsCount, Environment.NewLine);
                        else
                            result += string.Format("{0}.Add(new Term(\"{1}\", TermType.{2}, {3}));{4}", textBox2.Text, terms[i].Text.Replace("\"", @"\"""), terms[i].Type, terms[i].ArgsCount, Environment.NewLine);
                    }
                    result += string.Format("{0}", Environment.NewLine);
                    result += string.Format("Term[] {0} = {1}.ToArray();", textBox3.Text, textBox2.Text);
                }
            
                // Removes the trailing newline characters; assigning Text raises
                // RichTextBox1TextChanged, which enables the copy button.
                richTextBox1.Text = result.TrimEnd(new[] {'\r', '\n'});
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }
        
        void Button2Click(object sender, EventArgs e)
        {
            // Copies whatever the read-only output box holds; the button is enabled only when that
            // text is non-empty.
            Clipboard.SetText(richTextBox1.Text);
        }
        
        void RichTextBox1TextChanged(object sender, EventArgs e)
        {
            // Copying is disabled again whenever the output becomes empty.
            button2.Enabled = !string.IsNullOrEmpty(richTextBox1.Text);
        }
        
        void TextBox1TextChanged(object sender, EventArgs e)
        {
            // All three input boxes share one rule, so editing any of them re-evaluates the same
            // condition.
            button1.Enabled = CanTryConversion();
        }
        
        void TextBox2TextChanged(object sender, EventArgs e)
        {
            button1.Enabled = CanTryConversion();
        }
        
        void TextBox3TextChanged(object sender, EventArgs e)
        {
            button1.Enabled = CanTryConversion();
        }

        private bool CanTryConversion()
        {
            // Each of the expression, list name and array name must contain something other than
            // spaces; whether the names are valid identifiers is checked only when the button is
            // clicked.
            return !string.IsNullOrEmpty(textBox1.Text.Trim(' ')) && !string.IsNullOrEmpty(textBox2.Text.Trim(' ')) && !string.IsNullOrEmpty(textBox3.Text.Trim(' '));
        }
        
        protected override void Dispose(bool disposing)
        {
            // components may be null when no container-owned components were created.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Creates and positions the controls, connects their event handlers and sets the tab order
        /// (expression, list name, array name, language, generate, copy); the output box is
        /// read-only and outside the tab order.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(112, 32);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(328, 20);
            this.textBox2.TabIndex = 1;
            this.textBox2.TextChanged += new System.EventHandler(this.TextBox2TextChanged);
            // 
            // richTextBox1
            // 
            this.richTextBox1.Location = new System.Drawing.Point(112, 104);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(328, 172);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.TabStop = false;
            this.richTextBox1.Text = "";
            this.richTextBox1.TextChanged += new System.EventHandler(this.RichTextBox1TextChanged);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(112, 8);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(328, 20);
            this.textBox1.TabIndex = 0;
            this.textBox1.TextChanged += new System.EventHandler(this.TextBox1TextChanged);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(4, 104);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(104, 24);
            this.button1.TabIndex = 4;
            this.button1.Text = "get the code";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.Button1Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "SMath expression";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 20);
            this.label2.TabIndex = 0;
            this.label2.Text = "List name";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(4, 252);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(104, 24);
            this.button2.TabIndex = 5;
            this.button2.Text = "copy to clipboard";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.Button2Click);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 80);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(100, 20);
            this.label4.TabIndex = 0;
            this.label4.Text = "Language";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "C#",
            "VB.NET"});
            this.comboBox1.Location = new System.Drawing.Point(112, 80);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(121, 21);
            this.comboBox1.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 20);
            this.label3.TabIndex = 0;
            this.label3.Text = "Array name";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBox3
            // 
            this.textBox3.Location = new System.Drawing.Point(112, 56);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(328, 20);
            this.textBox3.TabIndex = 2;
            this.textBox3.TextChanged += new System.EventHandler(this.TextBox3TextChanged);
            // 
            // ConverterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(448, 284);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBox3);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.textBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConverterForm";
            this.ShowIcon = false;
            this.Text = "Expression ⇨ Terms";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
