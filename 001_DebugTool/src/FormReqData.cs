using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DebugTool
{
    /// <summary>
    /// Borderless request/log pane embedded in the main window's log splitter. It shows the lines
    /// raised by Commlog.LogReqStr.
    /// </summary>
    public partial class FormReqData : Form
    {
        public FormReqData()
        {
            InitializeComponent();
            // Commlog's thread raises LogReqStr without a null check, so the pane subscribes as it
            // is created, before Form1_Load calls Commlog.run().
            Commlog.LogReqStr += new Delegate_LogReqStr(onLogReqStr);
        }

        private void onActionLogReqStr(string msg)
        {
            richTextReqData.AppendText(msg);
            if (richTextReqData.Lines.Length > 4096)
            {
                int i = 2048;
                int j = richTextReqData.Lines.Length - i;
                richTextReqData.Lines = new List<string>(richTextReqData.Lines).GetRange(j, i).ToArray();
            }
            richTextReqData.SelectionStart = richTextReqData.Text.Length;
            richTextReqData.ScrollToCaret();
        }

        private void onLogReqStr(string strlog)
        {
            Action<string> actionDelegate = new Action<string>(onActionLogReqStr);
            try
            {
                // Raised on Commlog's thread. BeginInvoke posts the line to the UI thread without
                // blocking it; it throws if the window handle does not exist.
                this.BeginInvoke(actionDelegate, strlog);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message.ToString());
            }
        }
    }
}
