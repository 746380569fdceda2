using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace DebugTool
{
    /// <summary>
    /// Borderless received-data pane embedded in the main window's log splitter. It shows the
    /// bytes raised by Commlog.LogRxData and the lines raised by Commlog.LogStrAdd as text.
    /// </summary>
    public partial class FormRxData : Form
    {
        public FormRxData() : this(true)
        {
        }

        /// <summary>
        /// rx_data false makes the bare pane, for FormReqData, which subscribes to its own event.
        /// </summary>
        protected FormRxData(bool rx_data)
        {
            InitializeComponent();
            if (rx_data)
            {
                // Subscribed as the pane is created, so data raised after Form1_Load is shown.
                Commlog.LogRxData += new Delegate_LogRxData(onLogRxData);
                Commlog.LogStrAdd += new Delegate_LogStrAdd(onLogStrAdd);
            }
        }

        private void onActionLogAdd(string msg)
        {
            richTextRxData.AppendText(msg);
            if (richTextRxData.Lines.Length > 4096)
            {
                int i = 2048;
                int j = richTextRxData.Lines.Length - i;
                richTextRxData.Lines = new List<string>(richTextRxData.Lines).GetRange(j, i).ToArray();
            }
            richTextRxData.SelectionStart = richTextRxData.Text.Length;
            richTextRxData.ScrollToCaret();
        }

        protected void onLogAdd(string msg)
        {
            Action<string> actionDelegate = new Action<string>(onActionLogAdd);
            try
            {
                // The events are raised on worker threads. BeginInvoke posts the text to the UI
                // thread without blocking them; it throws if the window handle does not exist.
                this.BeginInvoke(actionDelegate, msg);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private void onLogRxData(byte[] by_data, int nlen)
        {
            // Bytes outside ASCII are shown as '?'.
            onLogAdd(Encoding.ASCII.GetString(by_data, 0, nlen));
        }

        private void onLogStrAdd(string strlog)
        {
            onLogAdd(strlog);
        }
    }
}
