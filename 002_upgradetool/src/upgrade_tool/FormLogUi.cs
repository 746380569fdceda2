/*
 * Shows log messages in a read-only text view that another form can host. On load it subscribes to
 * UiLogHandler.newLogEvent, and each message is marshalled onto the UI thread before it is
 * appended, trimmed and scrolled into view. onClearLog empties the view in the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UiLog;

using System.Windows.Forms;
namespace upgrade_tool
{
    public class FormLogUi : Form
    {
        private System.Windows.Forms.RichTextBox richTextLogLine;
        private System.ComponentModel.IContainer components = null;
        public FormLogUi()
        {
            InitializeComponent();
        }
        private void FormLogUi_Load(object sender, EventArgs e)
        {
            // Because the subscription is made in Load and not in the constructor, messages raised
            // before the form is loaded are not shown.
            UiLog.UiLogHandler.newLogEvent += new UiLog.NewLogReceived(onLogReceived);
        }


        private void onActionLogReceived(String msg)
        {
            richTextLogLine.AppendText(msg);
            if (richTextLogLine.Lines.Length > 4096)
            {
                int i = 2048;
                int j = richTextLogLine.Lines.Length - i;
                richTextLogLine.Lines  = new List<String>(richTextLogLine.Lines).GetRange(j, i).ToArray();
            }
            richTextLogLine.SelectionStart = richTextLogLine.Text.Length;
            richTextLogLine.ScrollToCaret();
        }
        private void onLogReceived(String msg)
        {


            Action<String> updateClientUiList = new Action<String>(onActionLogReceived);

            try
            {
                // BeginInvoke queues the append without blocking the logging thread; it throws if
                // the window handle does not exist yet or is gone, and the message is then only
                // written to the console.
                this.BeginInvoke(updateClientUiList, msg);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }        


        private void richTextLogLine_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The int argument is ignored; it only lets the method fit Action&lt;int&gt; for
        /// BeginInvoke.
        /// </summary>
        private void onActionLogClear(int tmp)
        {
            richTextLogLine.Text = "";
        }
        public void onClearLog()
        {
            Action<int> updateClientUiList = new Action<int>(onActionLogClear);

            try
            {
                this.BeginInvoke(updateClientUiList, 0);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.richTextLogLine = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // richTextLogLine
            // 
            this.richTextLogLine.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextLogLine.Location = new System.Drawing.Point(4, 12);
            this.richTextLogLine.Name = "richTextLogLine";
            this.richTextLogLine.ReadOnly = true;
            this.richTextLogLine.Size = new System.Drawing.Size(930, 258);
            this.richTextLogLine.TabIndex = 0;
            this.richTextLogLine.Text = "";
            this.richTextLogLine.TextChanged += new System.EventHandler(this.richTextLogLine_TextChanged);
            // 
            // FormLogUi
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(938, 271);
            this.Controls.Add(this.richTextLogLine);
            this.Name = "FormLogUi";
            this.Text = "FormLogUi";
            this.Load += new System.EventHandler(this.FormLogUi_Load);
            this.ResumeLayout(false);
        }
    }
}
