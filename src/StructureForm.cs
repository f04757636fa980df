/*
 * Parses the text box's expression with TermsConverter.ToTerms and rebuilds its postfix terms as a
 * tree, each node taking its arguments off a stack of nodes built before it. The button is enabled
 * only while the text holds more than spaces.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SM = SMath.Manager;

namespace DevelopmentTools
{
    /// <summary>
    /// Dialog that parses an expression and shows its terms as a tree: each node is a term, and
    /// its children are the term's arguments.
    /// </summary>
    public class StructureForm : Form
    {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox textBox1;
        private Button button1;
        private TreeView treeView1;
        
        public StructureForm()
        {
            InitializeComponent();
            
            // No text is set at start, so no TextChanged fires and the button has to be disabled
            // here.
            button1.Enabled = false;
        }
        
        void Button1Click(object sender, EventArgs e)
        {
            try
            {
                // Throws on an expression it can't parse; the catch shows the message and keeps
                // the previous tree.
                SM.Term[] terms = SM.TermsConverter.ToTerms(textBox1.Text);
                
                // Postfix order: a term's arguments are the last nodes built before it.
                var stack = new Stack<TreeNode>();
                // For "a+b*2" the terms are a, b, 2, *, +: "*" pops 2 and b, then "+" pops that
                // node and a, which leaves one root.
                foreach (SM.Term term in terms)
                {
                    var node = new TreeNode(string.Format("{0} ({1}, {2})", term.Text, term.Type, term.ArgsCount));
                    var args = new TreeNode[term.ArgsCount];
                    // Filled from the end because the stack gives the last argument first; if
                    // there are too few nodes, Pop throws and the catch reports it.
                    for (int i = args.Length - 1; i >= 0; i--)
                        args[i] = stack.Pop();
                    node.Nodes.AddRange(args);
                    stack.Push(node);
                }
                
                // ToArray lists the top of the stack first, so reversing puts any nodes left
                // unattached back in build order.
                var roots = stack.ToArray();
                Array.Reverse(roots);
                treeView1.BeginUpdate();
                treeView1.Nodes.Clear();
                treeView1.Nodes.AddRange(roots);
                treeView1.ExpandAll();
                treeView1.EndUpdate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }
        
        void TextBox1TextChanged(object sender, EventArgs e)
        {
            button1.Enabled = !string.IsNullOrEmpty(textBox1.Text.Trim(' '));
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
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
            this.button1.Location = new System.Drawing.Point(4, 32);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(104, 24);
            this.button1.TabIndex = 1;
            this.button1.Text = "show structure";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.Button1Click);
            // 
            // treeView1
            // 
            this.treeView1.Location = new System.Drawing.Point(112, 32);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(328, 244);
            this.treeView1.TabIndex = 2;
            // 
            // StructureForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(448, 284);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StructureForm";
            this.ShowIcon = false;
            this.Text = "Math's visual debug";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
