/*
 * Main window of a serial-port debug tool. The user picks a port from a refreshed list, starts or
 * stops a CommTask with the chosen settings, and sends typed or saved commands, which are turned
 * into byte arrays and queued with CommTask.add_tx_data. Form1_Load embeds the receive-log,
 * request-log and file-view child forms, subscribes to the static CommTask and Commlog events, and
 * starts Commlog. Those events are handed to the UI thread with BeginInvoke or Invoke before any
 * control is touched. m_userItemList backs listBox_CmdList row for row: each add, edit or drag
 * changes the list, saves it with ConfigSetHelper.SaveUserCmd, then rebuilds the list box so the
 * indexes still match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;
using System.Diagnostics;
using System.Management;


namespace DebugTool
{
    public partial class Form1 : Form
    {
        List<byte> mbyteRxData = new List<byte>();
        List<string> mLogStrLines = new List<string>();
        List<string> mReqStrLines = new List<string>();
        /// <summary>
        /// Only a placeholder; Form1_Load overwrites it with the product name, version and
        /// description before it is shown as the title.
        /// </summary>
        string mVersionInfo = "调试工具_NO_PROTO_V00.09_T";
        /// <summary>
        /// Backing list for cmbPortList.DataSource; UpdateSerialPortShow clears and refills this
        /// same instance.
        /// </summary>
        List<ListPortNameItem> mPortNameList = new List<ListPortNameItem>();
        public Form1()
        {
            InitializeComponent();

            mCurrSerialPort.PortName = "COM1";
            mCurrSerialPort.BaudRate = 115200;
            mCurrSerialPort.Parity = Parity.None;
            mCurrSerialPort.StopBits = StopBits.One;
            mCurrSerialPort.DataBits = 8;
            // The object returned by LoadPortConfig replaces the one configured above, so later
            // reads of mCurrSerialPort see the loaded settings rather than these literals.
            mCurrSerialPort = ConfigSetHelper.LoadPortConfig();
        }
        public string AssemblyDescription
        {
            get
            {
                // Reads the assembly's description attribute; with none present the getter returns
                // "", so the window title then ends in a bare underscore.
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((System.Reflection.AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }
        private void btn_open_log_Click(object sender, EventArgs e)
        {
            OpenFileDialog frmOpenFile = new OpenFileDialog();
            frmOpenFile.InitialDirectory = ".\\";
            frmOpenFile.Filter = "所有文件|*.*";
            frmOpenFile.RestoreDirectory = true;
            frmOpenFile.FilterIndex = 1;
            // Cancelling the dialog leaves without parsing anything.
            if (frmOpenFile.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // A null Bitmap is how the parser reports that the chosen file holds no image.
            Bitmap bm = parser_log_file.get_img_byte_array(frmOpenFile.FileName);
            if (bm == null)
            {
                MessageBox.Show("No image found in the file");
                return;
            }
            // Shown the way FormFileView shows its preview: one window, made once and reused.
            if (m_dlg_img_show == null)
            {
                m_dlg_img_show = new FormImageShown();
            }
            // The new file and bitmap are handed over before Show, so a reused window displays the
            // latest parse rather than the previous one.
            m_dlg_img_show.set_shown_info(frmOpenFile.FileName, bm);
            m_dlg_img_show.Show();
            m_dlg_img_show.BringToFront();
        } 
        private void Form1_Load(object sender, EventArgs e)
        {
            // Title format is "ProductName(ProductVersion)_Description".
            mVersionInfo = Application.ProductName + "(" + Application.ProductVersion + ")_" + AssemblyDescription;
            this.Text = mVersionInfo;
            ComboxImgList.Items.Clear();
            // Sending stays disabled until btnPortOpen_Click opens a port.
            btnSendCmd.Enabled = false;
            UpdateSerialPortShow();
            radioProtoCrown.Checked = true;
            // m_commTask is created here, so btnPortOpen_Click and Form1_FormClosing depend on
            // Load having run first.
            m_commTask = new CommTask();

            m_dlg_rx_data = new FormRxData();
            m_dlg_rx_data.FormBorderStyle = FormBorderStyle.None;
            // A form must have TopLevel set to false before WinForms lets it be added to another
            // control's Controls collection; the same step is repeated for each embedded form
            // below.
            m_dlg_rx_data.TopLevel = false;
            splitContainer_log.Panel1.Controls.Add(m_dlg_rx_data);
            // Sized one pixel smaller than the panel; the splitContainer resize handlers reapply
            // this rule whenever either panel changes size.
            m_dlg_rx_data.Width = splitContainer_log.Panel1.Width - 1;
            m_dlg_rx_data.Height = splitContainer_log.Panel1.Height - 1;
            m_dlg_rx_data.Show();

            m_dlg_req_data = new FormReqData();
            m_dlg_req_data.FormBorderStyle = FormBorderStyle.None;
            m_dlg_req_data.TopLevel = false;
            splitContainer_log.Panel2.Controls.Add(m_dlg_req_data);
            m_dlg_req_data.Width = splitContainer_log.Panel2.Width - 1;
            m_dlg_req_data.Height = splitContainer_log.Panel2.Height - 1;
            m_dlg_req_data.Show();

            // These are static events, so the handlers stay attached to this form for the life of
            // the process.
            CommTask.threadQuit += new Delegate_ThreadQuit(onCommTaskQuit);
            Commlog.NewImgGet += new Delegate_NewImgGet(onAddNewImage);
            Commlog.LogRxState += new Delegate_LogRxState(onRecvStateChange);

            // Started only after the handlers are attached, so events Commlog raises from the
            // start reach this form.
            Commlog.run();//log 线程开启

            mbyteRxData.Clear();
            m_dlg_file_view = new FormFileView();
            m_dlg_file_view.FormBorderStyle = FormBorderStyle.None;
            m_dlg_file_view.TopLevel = false;
            panel_img_viewer.Controls.Add(m_dlg_file_view);
            m_dlg_file_view.AutoSize = false;
            // The file view is sized to the panel's client area once, here; no handler resizes it
            // afterwards.
            m_dlg_file_view.Size = panel_img_viewer.ClientSize;
            m_dlg_file_view.Show();

            // m_userItemList stays null until this load, and every command-list handler reads it.
            m_userItemList = ConfigSetHelper.LoadUserCmd();
            // -1 shows the saved commands with no row selected.
            UpdateUserCmdShow(-1);

            timer500.Start();
        }
        bool GetSerialPortInfo()// get Port num from combox list
        {
            // The selected item carries strId (the port id parsed from the description) as well as
            // the text shown.
            ListPortNameItem list_item = (ListPortNameItem)cmbPortList.SelectedItem;
            if (list_item == null)
            {
                // With nothing selected, PortName is left unchanged and the caller gets false.
                return false;
            }
            mCurrSerialPort.PortName = list_item.strId;
            return true;
        }
        void UpdateSerialPortShow()
        {
            // Each entry is a hardware description string; ParserPortName extracts the port id
            // from it.
            string[] info_array = SerialPortHelper.MulGetHardwareInfo();

            mPortNameList.Clear();
            // The same list object is bound again below; clearing DataSource first forces the
            // combo box to re-read the refilled items, since assigning an unchanged reference
            // would not.
            cmbPortList.DataSource = null;
            try
            {
                foreach (string str in info_array)
                {
                    // An exception from parsing, or a null array, ends the loop; entries added
                    // before it remain, and the catch below swallows the error.
                    string str_id = SerialPortHelper.ParserPortName(str);
                    mPortNameList.Add(new ListPortNameItem(str_id, str));
                }

            }
            catch
            {
            }
            cmbPortList.DataSource = mPortNameList;
            cmbPortList.ValueMember = "strId";
            cmbPortList.DisplayMember = "strName";
            // Matches strId values against the current PortName, so the previously chosen port
            // stays selected when it is still present.
            cmbPortList.SelectedValue = mCurrSerialPort.PortName;
            // Enums print by name, so the default settings read "115200,One,8,None".
            labelComInfo.Text = String.Format("{0},{1},{2},{3}", mCurrSerialPort.BaudRate, mCurrSerialPort.StopBits, mCurrSerialPort.DataBits, mCurrSerialPort.Parity);
        }

        /// <summary>
        /// Rebuilds every row from m_userItemList through CmdUserHelper.GetFormatShow, so list-box
        /// index i always shows m_userItemList[i].
        /// </summary>
        void UpdateUserCmdShow(int n_sel_idx)
        {
            listBox_CmdList.Items.Clear();
            foreach (CmdUserItem item in m_userItemList)
            {
                listBox_CmdList.Items.Add(CmdUserHelper.GetFormatShow(item));
            }
            try
            {
                // An out-of-range index throws and is swallowed, leaving no row selected; for
                // example, with 3 rows left after deleting the last one, index 2 selects nothing.
                listBox_CmdList.SelectedIndex = n_sel_idx;
            }
            catch
            {
            }
        }

        private void btnPortOpen_Click(object sender, EventArgs e)
        {
            // The mode is read from the button text, which must match exactly the string set below
            // and the one CommTaskQuit restores.
            if ("Close serial port" == btnPortOpen.Text)
            {
                // Only stops the task here; the button text and port list are restored by
                // CommTaskQuit, which runs from the CommTask.threadQuit event.
                m_commTask.stop();
                btnSendCmd.Enabled = false;
            }
            else
            {
                if (!GetSerialPortInfo())
                {
                    MessageBox.Show("Serial port not selected");
                    // The task is stopped even on this early exit.
                    m_commTask.stop();
                    return;
                }
                // Starts communication with the settings held in mCurrSerialPort; the port list is
                // then locked so the selection cannot change while the task runs.
                m_commTask.run(mCurrSerialPort.PortName, mCurrSerialPort.BaudRate, mCurrSerialPort.Parity, mCurrSerialPort.DataBits, mCurrSerialPort.StopBits);
                cmbPortList.Enabled = false;
                btnPortOpen.Text = "Close serial port";
                btnSendCmd.Enabled = true;
            }

        }
        string save_yuv_data(int nwidth, int nheight, ref Byte[] bydata)
        {
            string file_name;
            try
            {
                SaveFileDialog FileDlg = new SaveFileDialog();
                FileDlg.Title = "Save ONLY-Y data";
                FileDlg.InitialDirectory = "";
                FileDlg.Filter = "OLY| *.OLY";
                // The dialog result is not checked: cancelling leaves FileName empty, which the
                // next test turns into a return of "".
                FileDlg.ShowDialog();
                file_name = FileDlg.FileName;
                if (file_name == "")
                    return "";
                using (FileStream filestream = new FileStream(file_name, FileMode.Create, FileAccess.Write))
                {
                    // Writes the whole buffer to a new or truncated file; the path is returned, or
                    // "" if anything in the try failed.
                    filestream.Write(bydata, 0, bydata.Length);
                    MessageBox.Show("SUCCESS");
                }
            }
            catch
            {
                file_name = "";
                Commlog.LogReqStr_Do("FAILURE");
            }
            return file_name;
        }
        void AddNewImage(Imageitems imgItem, bool b_import)
        {
            Commlog.LogReqStr_Do("-->show new image");
            try
            {
                string image_file_name = imgItem.file_name;
                // The save_datas folder and the item's own folder are both created on demand
                // before the bitmap is written.
                if (!System.IO.Directory.Exists("save_datas"))
                {
                    System.IO.Directory.CreateDirectory("save_datas");
                }
                string this_path = imgItem.file_path;
                if (!System.IO.Directory.Exists(this_path))
                {
                    System.IO.Directory.CreateDirectory(this_path);
                }
                // The full path is folder plus separator plus name, e.g. file_path "dir1" and
                // file_name "img1.bmp" give "dir1\img1.bmp" on Windows.
                string file_name = this_path + Path.DirectorySeparatorChar;
                file_name += image_file_name;

                imgItem.bm.Save(file_name, System.Drawing.Imaging.ImageFormat.Bmp);
                // The file view is told about the new file only after the save succeeded; any
                // failure skips this and is logged instead.
                m_dlg_file_view.form_file_view_notify_new_file(imgItem.file_path, imgItem.file_name);
            }
            catch
            {
                Commlog.LogReqStr_Do("Failed to save image");
            }

        }
        private void onAddNewImage(Imageitems img_item, bool b_import)
        {
            Action<Imageitems, bool> actionDelegate = (delegate(Imageitems imgItem, bool b_import1)
            {
                this.AddNewImage(imgItem, b_import1);
            });
            // The update is posted only when the raising thread's ThreadState equals Running
            // exactly; any other state value skips it. BeginInvoke queues the call to the UI
            // thread without making the raiser wait.
            if (Thread.CurrentThread.ThreadState == System.Threading.ThreadState.Running)
            {
                this.BeginInvoke(actionDelegate, img_item, b_import);
            }
        }
        void onRecvStateChange_Action(string show)
        {
            // The status text becomes a bracketed "yyyy-MM-dd_HH:mm:ss" timestamp followed
            // directly by the state text.
            string strTime = DateTime.Now.ToString("[yyyy-MM-dd_HH:mm:ss]");
            strTime += show;
            tSSL_rx_state.Text = strTime;
        }
        private void onRecvStateChange(string show)
        {
            Action<string> actionDelegate = (delegate(string strTXT)
            {
                this.onRecvStateChange_Action(strTXT);
            });
            if (Thread.CurrentThread.ThreadState == System.Threading.ThreadState.Running)
            {
                this.BeginInvoke(actionDelegate, show);
            }
        }
        /// <summary>
        /// Puts the UI back into the closed-port state: button reads "Open serial port", port list
        /// enabled, sending disabled.
        /// </summary>
        void CommTaskQuit(int n)
        {
            Commlog.LogReqStr_Do("****Serial communication ends and passes out****");
            btnPortOpen.Text = "Open serial port";
            cmbPortList.Enabled = true;
            btnSendCmd.Enabled = false;
            timer10ms.Stop();
        }
        private void onCommTaskQuit(int n)
        {
            Action<int> actionDelegate = (delegate(int n1)
            {
                this.CommTaskQuit(n1);
            });
            // Invoke is synchronous, so the thread raising threadQuit waits until the UI reset has
            // finished.
            this.Invoke(actionDelegate, n);
        }
        private void button3_Click(object sender, EventArgs e)
        {
        }
        private void ComboxImgList_SelectedIndexChanged(object sender, EventArgs e)
        {
            string strSelect = ComboxImgList.SelectedItem.ToString();
            if (strSelect == null)
                return;
        }
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {

            // The comm task is stopped first, then the UI thread blocks for one second before
            // closing continues.
            m_commTask.stop();

            Thread.Sleep(1000);
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Ends the whole process with exit code 0 once the window has closed, whatever other
            // threads are still running.
            Environment.Exit(0);
        }


        private void Form1_Shown(object sender, EventArgs e)
        {

        }

        private void btnUpdateComInfo_Click(object sender, EventArgs e)
        {
            UpdateSerialPortShow();
        } 

        private void timer10ms_Tick(object sender, EventArgs e)
        {
        }

        private void groupBox2_Enter(object sender, EventArgs e)
        {

        }

        private void btnPortSetting_Click(object sender, EventArgs e)
        {
            SerialPort port_live;
            FormPortSeting dlg = new FormPortSeting();
            // Copies the current combo selection into mCurrSerialPort so the dialog opens with the
            // port the user sees.
            GetSerialPortInfo();
            dlg.SetInitPortInfo(mCurrSerialPort);
            // port_live is fetched before the dialog runs and read only after OK; the values
            // copied are whatever that object holds at that point.
            port_live = dlg.GetPortInfo();
            if (DialogResult.OK == dlg.ShowDialog())
            {
                mCurrSerialPort.PortName = port_live.PortName;
                mCurrSerialPort.BaudRate = port_live.BaudRate;
                mCurrSerialPort.DataBits = port_live.DataBits;
                mCurrSerialPort.StopBits = port_live.StopBits;
                mCurrSerialPort.Parity = port_live.Parity;
                // The port list and settings label are refreshed from the new values before they
                // are persisted.
                UpdateSerialPortShow();
                // Enums are stored as their numeric values, e.g. StopBits.One as 1 and Parity.None
                // as 0.
                ConfigSetHelper.SetPortConfig(mCurrSerialPort.PortName, mCurrSerialPort.BaudRate, (int)mCurrSerialPort.StopBits, mCurrSerialPort.DataBits, (int)mCurrSerialPort.Parity);
            }
        }
        private void btnSendCmd_Click(object sender, EventArgs e)
        {
            string strSrc;
            CommTask.UserDefDataType eprotoType = CommTask.UserDefDataType.E_USER_DATA_PROTO_CROW;

            List<byte> cmdCtx = new List<byte>();
            strSrc = richTextCmd.Text;
            if (strSrc.Length == 0)
            {
                MessageBox.Show("Send data cannot be empty");
                return;
            }
            // The protocol defaults to Crown when neither radio button is checked.
            if (radioProtoCrown.Checked)
            {
                eprotoType = CommTask.UserDefDataType.E_USER_DATA_PROTO_CROW;
            }
            else if (radioProtoNo.Checked)
            {
                eprotoType = CommTask.UserDefDataType.E_USER_DATA_PROTO_NO;
            }
            cmdCtx.Clear();
            if (chkbox_is_hex.Checked)
            {
                // In hex mode all spaces, tabs and line breaks are removed so the digits can be
                // read in pairs.
                strSrc = strSrc.Replace(" ", "");
                strSrc = strSrc.Replace("\r", "");
                strSrc = strSrc.Replace("\n", "");
                strSrc = strSrc.Replace("\t", "");

                try
                {
                    // Each pair of characters becomes one byte; with an odd length the last
                    // character is dropped, e.g. "0A1B2" gives 0x0A, 0x1B.
                    for (int i = 0; i < strSrc.Length / 2; i++)
                    {
                        Byte hex_byte;
                        hex_byte = Convert.ToByte(strSrc.Substring(i * 2, 2), 16);
                        cmdCtx.Add(hex_byte);
                    }
                    // Data is queued only after every pair has parsed; a non-hex pair throws a
                    // FormatException, which is shown to the user and nothing is sent.
                    CommTask.add_tx_data(cmdCtx.ToArray(), 10, eprotoType);
                }
                catch (Exception ee)
                {
                    MessageBox.Show("Invalid input:" + ee.Message);
                }
            }
            else
            {
                // Text mode sends ASCII bytes; characters outside ASCII are encoded as '?' (0x3F).
                CommTask.add_tx_data(System.Text.Encoding.ASCII.GetBytes(strSrc), 10, eprotoType);
            }
        }
        private void cmbPortList_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void timer500_Tick(object sender, EventArgs e)
        {
        }



        private void btnAddCmd_Click(object sender, EventArgs e)
        {
            FormCmdEdit dlg = new FormCmdEdit();
            CmdUserItem itemCmd;
            // Read before the dialog opens, because the selection determines which row is
            // highlighted afterwards.
            int n_old_sel = listBox_CmdList.SelectedIndex;
            if (DialogResult.OK == dlg.ShowDialog())
            {
                // The new command always goes to the end of the list, but the row selected
                // afterwards is the old selection plus one; e.g. old row 1 selects row 2, and no
                // selection (-1) selects row 0.
                n_old_sel += 1;
                itemCmd = dlg.GetCmdItem();
                m_userItemList.Add(itemCmd);
                ConfigSetHelper.SaveUserCmd(m_userItemList);
                UpdateUserCmdShow(n_old_sel);
            }

        }

        private void btnUserCmdMod_Click(object sender, EventArgs e)
        {
            FormCmdEdit dlg;
            CmdUserItem itemCmd;
            int n_sel_idx = listBox_CmdList.SelectedIndex;
            List<CmdUserItem> list_user;

            if (-1 == n_sel_idx)
            {
                return;
            }
            itemCmd = m_userItemList.ElementAt(n_sel_idx);
            dlg = new FormCmdEdit(itemCmd);
            if (DialogResult.OK != dlg.ShowDialog())
            {
                return;
            }
            itemCmd = dlg.GetCmdItem();
            // An edit that leaves the command text empty is treated as a delete.
            if ((itemCmd.strCmd == null) || (itemCmd.strCmd == ""))
                itemCmd = null;
            
            if (null == itemCmd)
            {
                // After removal the same index is reselected, which highlights the following
                // command, or nothing when the last row was removed.
                m_userItemList.RemoveAt(n_sel_idx);
            }
            else
            {
                // Builds a new list with the edited item in the selected position and every other
                // item kept in order, then swaps it in for m_userItemList.
                list_user = new List<CmdUserItem>();
                int i = 0;
                foreach (CmdUserItem item in m_userItemList)
                {
                    if (i == n_sel_idx)
                    {
                        list_user.Add(itemCmd);
                    }
                    else
                    {
                        list_user.Add(item);
                    }
                    i++;
                }
                m_userItemList = list_user;
            }
 
            ConfigSetHelper.SaveUserCmd(m_userItemList);
            UpdateUserCmdShow(n_sel_idx);

        }

        private void btnSndListCmd_Click(object sender, EventArgs e)
        {
            int n_sel_idx;
            CmdUserItem itemCmd;
            string strSrc;
            CommTask.UserDefDataType eUserProtoType;
            List<byte> cmdCtx = new List<byte>();

            n_sel_idx = listBox_CmdList.SelectedIndex;
            if (-1 == n_sel_idx)
            {
                MessageBox.Show("Send data not selected");
                return;
            }
            itemCmd = m_userItemList.ElementAt(n_sel_idx);
            if ((itemCmd == null) || (itemCmd.strCmd == null) || (itemCmd.strCmd == ""))
            {
                MessageBox.Show("Send data cannot be empty");
                return;
            }

            // Crown-typed commands use the Crown protocol; raw and any other type are sent without
            // it.
            if (itemCmd.eCmdProtoType == CmdUserProtoType.E_CMD_PROTO_CROWN)
            {
                eUserProtoType = CommTask.UserDefDataType.E_USER_DATA_PROTO_CROW;
            }
            else if (itemCmd.eCmdProtoType == CmdUserProtoType.E_CMD_PROTO_RAW)
            {
                eUserProtoType = CommTask.UserDefDataType.E_USER_DATA_PROTO_NO;
            }
            else
            {
                eUserProtoType = CommTask.UserDefDataType.E_USER_DATA_PROTO_NO;
            }

            cmdCtx.Clear();
            strSrc = itemCmd.strCmd;
            // The stored string type decides the conversion, using the same hex pairing and ASCII
            // rules as btnSendCmd_Click.
            if (itemCmd.eCmdStrType == CmdUserStrType.E_CMD_STR_TYPE_HEX)
            {
                strSrc = strSrc.Replace(" ", "");
                strSrc = strSrc.Replace("\r", "");
                strSrc = strSrc.Replace("\n", "");
                strSrc = strSrc.Replace("\t", "");
                try
                {
                    for (int i = 0; i < strSrc.Length / 2; i++)
                    {
                        Byte hex_byte;
                        hex_byte = Convert.ToByte(strSrc.Substring(i * 2, 2), 16);
                        cmdCtx.Add(hex_byte);
                    }
                    CommTask.add_tx_data(cmdCtx.ToArray(), 10, eUserProtoType);
                }
                catch (Exception ee)
                {
                    MessageBox.Show("Invalid input:" + ee.Message);
                }
            }
            else
            {
                CommTask.add_tx_data(System.Text.Encoding.ASCII.GetBytes(strSrc), 10, eUserProtoType);
            }
        }

        private void listBox_CmdList_MouseDown(object sender, MouseEventArgs e)
        {
            // Skipping multi-click presses keeps a double-click from starting a drag, so
            // listBox_CmdList_DoubleClick can still open the editor.
            if (e.Clicks <= 1)
            {
                int n_sel_idx;
                CmdUserItem itemCmd;
                n_sel_idx = listBox_CmdList.SelectedIndex;
                if (-1 == n_sel_idx)
                {
                    return;
                }
                itemCmd = m_userItemList.ElementAt(n_sel_idx);
                if (itemCmd == null)
                    return;
                ListBox lb = (ListBox)sender;

                // The dragged row travels as its index formatted as text, e.g. row 3 as "3";
                // listBox_CmdList_DragDrop parses it back.
                lb.DoDragDrop(string.Format("{0:G}", n_sel_idx), DragDropEffects.All);

            }
        }

        private void listBox_CmdList_DragEnter(object sender, DragEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            // In the designer this handler is wired only to listBox_CmdList, and drops there are
            // treated as moves.
            if (lb.Equals(listBox_CmdList))
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void listBox_CmdList_DragDrop(object sender, DragEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            CmdUserItem itemCmd;
            int n_sel_drag_src_idx;
            int n_sel_drag_dest_idx;
            int n_sel_last_focus_idx;
            // e.X and e.Y are screen coordinates, so they are converted to list-box client
            // coordinates before the hit test.
            Point point = lb.PointToClient(new Point(e.X, e.Y));
            n_sel_drag_dest_idx = lb.IndexFromPoint(point);
            // IndexFromPoint gives -1 when the drop lands below the last row, and such drops are
            // ignored.
            if (n_sel_drag_dest_idx == -1)
            {
                return;
            }
            if (!e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                return;
            }
            try
            {
                // Text dropped from outside that is not a number makes Parse throw; the catch
                // below reports it and the list stays unchanged.
                n_sel_drag_src_idx = Int32.Parse((string)e.Data.GetData(DataFormats.StringFormat,
                    true));
                itemCmd = m_userItemList.ElementAt(n_sel_drag_src_idx);
                if (n_sel_drag_src_idx == n_sel_drag_dest_idx)
                {
                    return;
                }
 

                if (n_sel_drag_src_idx < n_sel_drag_dest_idx)
                {
                    // Moving down inserts before removing; e.g. A B C D with A dragged from 0 to 2
                    // becomes A B A C D, then B A C D, so A ends at index 1, the dest-1 focused
                    // below.
                    m_userItemList.Insert(n_sel_drag_dest_idx, itemCmd);
                    m_userItemList.RemoveAt(n_sel_drag_src_idx);

                    if (n_sel_drag_dest_idx > 0)
                    {
                        n_sel_last_focus_idx = n_sel_drag_dest_idx - 1;
                    }
                    else
                        n_sel_last_focus_idx = 0;
                }
                else
                {
                    // Moving up removes first; e.g. A B C D with D dragged from 3 to 1 becomes A B
                    // C, then A D B C, so D sits exactly at the destination index.
                    m_userItemList.RemoveAt(n_sel_drag_src_idx);
                    m_userItemList.Insert(n_sel_drag_dest_idx, itemCmd);
                    n_sel_last_focus_idx = n_sel_drag_dest_idx;
                }
                // The new order is saved before the list box is rebuilt, so the saved file and the
                // display agree.
                ConfigSetHelper.SaveUserCmd(m_userItemList);
                UpdateUserCmdShow(n_sel_last_focus_idx);
            }
            catch (Exception ee)
            {
                MessageBox.Show("err\r\n" + ee.Message);
            }

        }

        private void listBox_CmdList_DragOver(object sender, DragEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            if (lb.Equals(listBox_CmdList))
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void cmbPortList_DropDown(object sender, EventArgs e)
        {
            // The port list is re-queried each time it drops down, so ports attached since the
            // last refresh appear.
            UpdateSerialPortShow();
        }

        /// <summary>
        /// Same edit rules as btnUserCmdMod_Click: empty command text deletes the entry, otherwise
        /// the entry is replaced in place and saved.
        /// </summary>
        private void listBox_CmdList_DoubleClick(object sender, EventArgs e)
        {
            FormCmdEdit dlg;
            CmdUserItem itemCmd;
            int n_sel_idx = listBox_CmdList.SelectedIndex;
            List<CmdUserItem> list_user;

            if (-1 == n_sel_idx)
            {
                return;
            }
            itemCmd = m_userItemList.ElementAt(n_sel_idx);
            dlg = new FormCmdEdit(itemCmd);
            if (DialogResult.OK != dlg.ShowDialog())
            {
                return;
            }
            itemCmd = dlg.GetCmdItem();
            if ((itemCmd.strCmd == null) || (itemCmd.strCmd == ""))
                itemCmd = null;
            
            if (null == itemCmd)
            {
                m_userItemList.RemoveAt(n_sel_idx);
            }
            else
            {
                list_user = new List<CmdUserItem>();
                int i = 0;
                foreach (CmdUserItem item in m_userItemList)
                {
                    if (i == n_sel_idx)
                    {
                        list_user.Add(itemCmd);
                    }
                    else
                    {
                        list_user.Add(item);
                    }
                    i++;
                }
                m_userItemList = list_user;
            }
 
            ConfigSetHelper.SaveUserCmd(m_userItemList);
            UpdateUserCmdShow(n_sel_idx);
        }

        private void splitContainer1_Panel1_Resize(object sender, EventArgs e)
        {
            // The resize handlers can fire during InitializeComponent, before Form1_Load creates
            // the child forms; these null checks skip that case.
            if (m_dlg_rx_data != null)
            {
                // On a resize of either panel, both embedded forms are removed, resized to their
                // panel minus one pixel, added back and shown again.
                splitContainer_log.Panel1.Controls.Clear();
                m_dlg_rx_data.Hide();
                m_dlg_rx_data.Width = splitContainer_log.Panel1.Size.Width - 1;
                m_dlg_rx_data.Height = splitContainer_log.Panel1.Size.Height - 1;
                // Console output is visible only when the process has a console attached.
                Console.WriteLine("m_dlg_rx_data.w={0:G}, m_dlg_rx_data.h={1:G}", m_dlg_rx_data.Size.Width, m_dlg_rx_data.Size.Height);
                splitContainer_log.Panel1.Controls.Add(m_dlg_rx_data);
                m_dlg_rx_data.Show();
            }
            if (m_dlg_req_data != null)
            {
                splitContainer_log.Panel2.Controls.Clear();
                m_dlg_req_data.Hide();
                m_dlg_req_data.Width = splitContainer_log.Panel2.Size.Width - 1;
                m_dlg_req_data.Height = splitContainer_log.Panel2.Size.Height - 1;
                Console.WriteLine("m_dlg_req_data.w={0:G}, m_dlg_req_data.h={1:G}", m_dlg_req_data.Size.Width, m_dlg_req_data.Size.Height);
                splitContainer_log.Panel2.Controls.Add(m_dlg_req_data);
                m_dlg_req_data.Show();
            }
        }

        /// <summary>
        /// Same steps as the Panel1 handler, so resizing either side refits both log forms.
        /// </summary>
        private void splitContainer1_Panel2_Resize(object sender, EventArgs e)
        {
            if (m_dlg_rx_data != null)
            {
                splitContainer_log.Panel1.Controls.Clear();
                m_dlg_rx_data.Hide();
                m_dlg_rx_data.Width = splitContainer_log.Panel1.Size.Width - 1;
                m_dlg_rx_data.Height = splitContainer_log.Panel1.Size.Height - 1;
                Console.WriteLine("m_dlg_rx_data.w={0:G}, m_dlg_rx_data.h={1:G}", m_dlg_rx_data.Size.Width, m_dlg_rx_data.Size.Height);
                splitContainer_log.Panel1.Controls.Add(m_dlg_rx_data);
                m_dlg_rx_data.Show();
            }
            if (m_dlg_req_data != null)
            {
                splitContainer_log.Panel2.Controls.Clear();
                m_dlg_req_data.Hide();
                m_dlg_req_data.Width = splitContainer_log.Panel2.Size.Width - 1;
                m_dlg_req_data.Height = splitContainer_log.Panel2.Size.Height - 1;
                Console.WriteLine("m_dlg_req_data.w={0:G}, m_dlg_req_data.h={1:G}", m_dlg_req_data.Size.Width, m_dlg_req_data.Size.Height);
                splitContainer_log.Panel2.Controls.Add(m_dlg_req_data);
                m_dlg_req_data.Show();
            }
        }

        List<Imageitems> m_imageItems = new List<Imageitems>();
        /// <summary>
        /// Holds the chosen port name and line settings shared by the port list, the settings
        /// dialog and btnPortOpen_Click; in this file it is only read and written as settings,
        /// never opened.
        /// </summary>
        System.IO.Ports.SerialPort mCurrSerialPort = new SerialPort();

        List<CmdUserItem> m_userItemList;

        /// <summary>
        /// Created on the first successful log parse and reused for later ones.
        /// </summary>
        private FormImageShown m_dlg_img_show;
        private FormRxData m_dlg_rx_data;
        private FormReqData m_dlg_req_data;
        private FormFileView m_dlg_file_view;
        private CommTask m_commTask;
        private Size m_size_begin;


    }
}
