/*
 * Main window of the upgrade tool: the user loads a package file, picks a serial port and starts
 * an upgrade that runs on a worker object chosen from the package notes, while log output appears
 * in an embedded FormLogUi. b_upgrade_busy and upgrade_thread together track whether an upgrade is
 * running. They are set when one starts and cleared only when the worker raises its quit event,
 * which, like USB arrival and removal events, is marshalled onto the UI thread with Invoke. The
 * serial port list is rescanned at startup, on each USB event while idle, when the drop-down opens
 * and after an upgrade ends.
 */
using System;
using System.Linq;
using System.IO;

using System.Windows.Forms;
using System.Management;
namespace upgrade_tool
{
    public class upgrade_tool_main : Form
    {
        private Button btnLoadFile;
        private Button btnStart;
        private Label label1;
        private TextBox txtBoxFwFile;
        private Label label2;
        private Label label3;
        private ComboBox cmboxComport;
        private TextBox txtBoxPortInfo;
        private ListView lstview_device_tbl;
        private RichTextBox richTextLog;
        private Button btnCancel;
        private Panel panelLog;
        private Button btnClearLog;
        private PictureBox pictureBox1;
        private Label label4;
        private Label label5;

        /// <summary>
        /// Null until a package loads successfully; a failed or cancelled load keeps the previous
        /// package.
        /// </summary>
        private firmware_file file_firmware = null;
        private FormLogUi form_log_ui = null;

        /// <summary>
        /// Holds the worker for the current or last started upgrade; the quit handler sets it back
        /// to null.
        /// </summary>
        private UpgradeThreadBase upgrade_thread = null;
        private Splash.EZUSB ezUSB = new Splash.EZUSB();

        /// <summary>
        /// True from the moment an upgrade starts until its quit event is handled; USB events do
        /// not rescan ports while it is set.
        /// </summary>
        private Boolean b_upgrade_busy = false;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// When idle, enables the file, port and start controls; while busy, enables only the
        /// cancel button, which is shown only in that state. Always returns true.
        /// </summary>
        private bool UiSetUpgradeBusy()
        {
            if (b_upgrade_busy) {
                btnLoadFile.Enabled = false;
                cmboxComport.Enabled = false;
                btnStart.Enabled = false;
                btnCancel.Enabled = true;
                btnCancel.Visible = true;
            }
            else {
                btnLoadFile.Enabled = true;
                cmboxComport.Enabled = true;
                btnStart.Enabled = true;
                btnCancel.Enabled              = false;
                btnCancel.Visible              = false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the port list had to be rebuilt and false when the scanned names match
        /// the current items, so callers log a port count only on a change. A null or empty scan,
        /// or an exception, leaves a single blank item (or no items on error) and also returns
        /// true.
        /// </summary>
        private bool FindAvailablePorts()
        {
            bool lRet = false;
            try
            {
                string[] lComList = Helpers.SerialPortHelper.MulGetHardwareInfo();

                if (null == lComList)
                {
                    cmboxComport.Items.Clear();
                    cmboxComport.Items.Add("");
                    cmboxComport.SelectedIndex = -1;
                    lRet = true;
                    return lRet;
                }


                int serialCounter = 0;
                // Equal counts alone are not enough: with items COM3 and COM4 and a scan of COM4
                // and COM5, the counts match but COM5 is missing, so the list is rebuilt.
                if (lComList.Count() == cmboxComport.Items.Count)
                {

                    foreach (string item in lComList)
                    {
                        if (false == cmboxComport.Items.Contains(item))
                        {
                            lRet = true;
                            break;
                        }
                    }
                }
                else
                {
                    lRet = true;
                }


                // This check comes after the comparison, so an empty scan always replaces the
                // items with one blank entry and no selection.
                if (lComList.Count() == 0)
                {
                    cmboxComport.Items.Clear();
                    cmboxComport.Items.Add("");
                    cmboxComport.SelectedIndex = -1;
                    lRet = true;
                    return lRet;
                }


                if (lRet)
                {
                    // The previous selection is restored by name after the rebuild. In the example
                    // above, COM4 is reselected at its new index 0; if the old port vanished, the
                    // first item is chosen.
                    string temp = cmboxComport.Text;
                    if (null == temp)
                    {
                        temp = "";
                    }
                    cmboxComport.Items.Clear();
                    foreach (string portName in lComList)
                    {
                        serialCounter = cmboxComport.Items.Add(portName);
                        if (temp == portName)
                        {
                            cmboxComport.SelectedIndex = serialCounter;

                        }
                    }

                    if ((cmboxComport.SelectedIndex == -1) && (cmboxComport.Items.Count > 0) )
                    {
                        cmboxComport.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "FIND PORT ERROR: " + e.Message);
                cmboxComport.Items.Clear();
                cmboxComport.SelectedIndex = -1;
                lRet = true;
            }
            return lRet;
        }


        void InitializeSerialPort()
        {
            FindAvailablePorts();
            // Forces the first port at startup, overriding whatever FindAvailablePorts selected.
            if (cmboxComport.Items.Count > 0)
            {
                cmboxComport.SelectedIndex = 0;
            }
        }

        public upgrade_tool_main()
        {
            InitializeComponent();
            InitializeSerialPort();

        }


        /// <summary>
        /// Runs on the UI thread once the worker quits, whether it finished, failed or was
        /// cancelled; the rescan happens before the busy flag is cleared and the controls are
        /// re-enabled.
        /// </summary>
        private void onActionUpgradeQuitReceived(ThreadQuitEventArgs e)
        {
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "..........");
            cmboxComport.Enabled = true;
            FindAvailablePorts();



            b_upgrade_busy = false;
            upgrade_thread = null;
            UiSetUpgradeBusy();
        }

        private void onUpgradeQuitReceived(object sender, ThreadQuitEventArgs e)
        {

            Action<ThreadQuitEventArgs> threadBeginLogUi = new Action<ThreadQuitEventArgs>(onActionUpgradeQuitReceived);
            // Invoke is synchronous, so the worker's thread waits until the UI has been reset.
            this.Invoke(threadBeginLogUi, e);

        }
        private void onActionUsbDeviceEvent(Object sender, EventArrivedEventArgs e)
        {
            // The class names are the WMI intrinsic events for an instance being created or
            // deleted, logged as insert and remove.
            if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "USB<--INSERT");
            }
            else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "USB-->REMOVE");
            }
            else
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "USB-->unkow");
            }

            // Skipping the rescan while busy keeps the port list steady during an upgrade.
            if (!b_upgrade_busy)
            {
                if (FindAvailablePorts())
                {
                    int port_count = 0;
                    port_count = cmboxComport.Items.Count;
                    // A single blank item is what FindAvailablePorts leaves when no port exists,
                    // so it is reported as zero ports.
                    if (1 == port_count)
                    {
                        if (cmboxComport.Items.Contains(""))
                        {
                            port_count = 0;
                        }
                        else
                        {
                            port_count = 1;
                        }
                    }
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "CURR PORT NUMBER: " + port_count);
                }


            }
        }
        private void onUsbDeviceEvent(Object sender, EventArrivedEventArgs e)
        {
            Action<Object, EventArrivedEventArgs> threadBeginLogUi = new Action<Object, EventArrivedEventArgs>(onActionUsbDeviceEvent);
            this.Invoke(threadBeginLogUi, sender, e);
        }
        private void upgrade_tool_main_Load(object sender, EventArgs e)
        {
            this.Text = Application.ProductName;
            this.Text = this.Text + "-" + Application.ProductVersion;


            // The same handler is passed for both callbacks; it marshals to the UI thread itself
            // through Invoke.
            ezUSB.AddUSBEventWatcher(onUsbDeviceEvent, onUsbDeviceEvent, new TimeSpan(0, 0, 3));

            form_log_ui = new FormLogUi();
            form_log_ui.FormBorderStyle = FormBorderStyle.None;
            // A Form must have TopLevel set to false before it can be added to another control's
            // Controls collection; the log form is sized one pixel smaller than the panel.
            form_log_ui.TopLevel = false;
            form_log_ui.Width = panelLog.Width - 1;
            form_log_ui.Height = panelLog.Height - 1;
            panelLog.Controls.Add(form_log_ui);
            form_log_ui.Show();
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }






        private void btnFirmware_Click(object sender, EventArgs e)
        {


            // Any earlier worker is asked to stop before a new one is created, and the log is
            // cleared before the new run's header lines are written.
            if (null != upgrade_thread)
            {
                upgrade_thread.stop();
            }

            form_log_ui.onClearLog();
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, Application.ProductName + "-" + Application.ProductVersion);
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, txtBoxFwFile.Text);
            if (null == file_firmware)
            {
                MessageBox.Show(this, "pkg file is no selected");
                return;
            }


            // The worker type is chosen from the package notes text: "v133" or "V133" selects
            // UpgradeThreadV133, then "x1500" or "X1500" selects UpgradeThreadX1500, and anything
            // else selects the default UpgradeThread.
            if (file_firmware.FILE_BODY.STR_notes.Contains("v133") || file_firmware.FILE_BODY.STR_notes.Contains("V133"))
            {
                upgrade_thread = new UpgradeThreadV133();
            }
            else  if (file_firmware.FILE_BODY.STR_notes.Contains("x1500") || file_firmware.FILE_BODY.STR_notes.Contains("X1500"))
            {
                upgrade_thread = new UpgradeThreadX1500();
            }
            else 
            {
                upgrade_thread = new UpgradeThread();
            }

            upgrade_thread.FW_file   = file_firmware;
            upgrade_thread.PORT_name = cmboxComport.Text;

            if ((null == upgrade_thread.PORT_name) || (upgrade_thread.PORT_name == ""))
            {
                MessageBox.Show(this, "port is not selected");
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "port is not selected");
                return;
            }

            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "START：PORT NUMBER：" + upgrade_thread.PORT_name);
            b_upgrade_busy = true;
            // The quit handler is attached before start, so an upgrade that ends at once still
            // resets the UI.
            upgrade_thread.thread_quit_event += new UpgradeQuitEventHandler(onUpgradeQuitReceived);
            upgrade_thread.start();

            UiSetUpgradeBusy();
        }

        private void btnLoadFile_Click(object sender, EventArgs e)
        {
            String last_file_path = txtBoxFwFile.Text;
            String initial_dir;

            if ("" == last_file_path)
            {
                initial_dir = AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                initial_dir = last_file_path;
            }


            OpenFileDialog lDialog = new OpenFileDialog();

            // Only one filter is defined, so FilterIndex 1 shows .bmp and .pkg files together.
            lDialog.Filter = "cff files (*.bmp,*.pkg) | *.bmp;*.pkg";
            lDialog.FilterIndex = 1;
            lDialog.RestoreDirectory = true;
            lDialog.Title = "PKG select";

            if (lDialog.ShowDialog() == DialogResult.OK)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "PKG Loading：" + lDialog.FileName);
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, lDialog.FileName);

                // load_file returns null when the file cannot be parsed as a package; only a
                // successful load replaces file_firmware and the path shown, and enables start.
                firmware_file temp_firmware = firmware_file.load_file(lDialog.FileName);

                if (temp_firmware == null)
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "PKG Loading：File data error");
                    MessageBox.Show(this, "File data error");
                    return;
                }
                else
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "PKG Loading：Success");

                    txtBoxFwFile.Text = lDialog.FileName;
                    file_firmware = temp_firmware;

                    btnStart.Enabled = true;
                }
            }


        }





        private void cmboxComport_SelectedIndexChanged(object sender, EventArgs e)
        {

            String lComPort = cmboxComport.Text;
            txtBoxPortInfo.Text = "PORT INFO\n";
            if (null == lComPort)
            {
                return;
            }


            try
            {
                welretor_usb.wdk_usb.HIDD_VIDPID parentdevice = welretor_usb.wdk_usb.USB.who_seiralport_by_portname(lComPort,null);
                // A lookup that finds no device leaves the box showing only its header line.
                if (string.IsNullOrEmpty(parentdevice.Name))
                {
                    return;
                }

                txtBoxPortInfo.Text = parentdevice.Name + "\r\n" + parentdevice.ClassGuid + "\r\n" + parentdevice.PNPDeviceID + "\r\n" + parentdevice.LocationPaths;

            }
            catch (Exception e1)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "GET PORT INFO ERROR：" + e1.Message);
                return;
            }
        }



        private void btnCancel_Click(object sender, EventArgs e)
        {

            // Cancel only requests a stop; the UI stays busy until the worker's quit event
            // arrives, and the button is disabled meanwhile so it cannot be pressed twice. If no
            // upgrade is running, the controls are simply reset.
            if (null != upgrade_thread && b_upgrade_busy)
            {
                btnCancel.Enabled = false;
                upgrade_thread.stop();

                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_WARN, "CANCEL....");
            }
            else
            {
                b_upgrade_busy = false;
                UiSetUpgradeBusy();
            }

        }

        private void cmboxComport_DropDown(object sender, EventArgs e)
        {
            
            // Rescanning when the list opens lets it catch up with ports that changed while USB
            // events were ignored during an upgrade.
            if (FindAvailablePorts())
            {
                int port_count = 0;
                port_count = cmboxComport.Items.Count;
                if (1 == port_count)
                {
                    if (cmboxComport.Items.Contains(""))
                    {
                        port_count = 0;
                    }
                    else
                    {
                        port_count = 1;
                    }
                }
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "CURR PORT: " + port_count + "!");
            }
            
        }

        private void btnClearLog_Click(object sender, EventArgs e)
        {
            form_log_ui.onClearLog();
        }

        private void upgrade_tool_main_FormClosed(object sender, FormClosedEventArgs e)
        {

            // Environment.Exit ends the process, including any worker thread still running an
            // upgrade.
            Environment.Exit(0);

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(upgrade_tool_main));
            this.btnLoadFile = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtBoxFwFile = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cmboxComport = new System.Windows.Forms.ComboBox();
            this.txtBoxPortInfo = new System.Windows.Forms.TextBox();
            this.lstview_device_tbl = new System.Windows.Forms.ListView();
            this.richTextLog = new System.Windows.Forms.RichTextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panelLog = new System.Windows.Forms.Panel();
            this.btnClearLog = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnLoadFile
            // 
            this.btnLoadFile.Font = new System.Drawing.Font("宋体", 11F);
            this.btnLoadFile.Location = new System.Drawing.Point(741, 9);
            this.btnLoadFile.Name = "btnLoadFile";
            this.btnLoadFile.Size = new System.Drawing.Size(132, 30);
            this.btnLoadFile.TabIndex = 2;
            this.btnLoadFile.Text = "select pkg";
            this.btnLoadFile.UseVisualStyleBackColor = true;
            this.btnLoadFile.Click += new System.EventHandler(this.btnLoadFile_Click);
            // 
            // btnStart
            // 
            this.btnStart.Enabled = false;
            this.btnStart.Font = new System.Drawing.Font("宋体", 11F);
            this.btnStart.Location = new System.Drawing.Point(741, 45);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(132, 30);
            this.btnStart.TabIndex = 4;
            this.btnStart.Text = "start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnFirmware_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 11F);
            this.label1.Location = new System.Drawing.Point(9, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(71, 15);
            this.label1.TabIndex = 6;
            this.label1.Text = "pkg file";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // txtBoxFwFile
            // 
            this.txtBoxFwFile.Font = new System.Drawing.Font("宋体", 11F);
            this.txtBoxFwFile.Location = new System.Drawing.Point(81, 12);
            this.txtBoxFwFile.MaxLength = 512;
            this.txtBoxFwFile.Name = "txtBoxFwFile";
            this.txtBoxFwFile.ReadOnly = true;
            this.txtBoxFwFile.Size = new System.Drawing.Size(654, 24);
            this.txtBoxFwFile.TabIndex = 7;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("宋体", 11F);
            this.label2.Location = new System.Drawing.Point(679, 114);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(159, 75);
            this.label2.TabIndex = 8;
            this.label2.Text = "tips：\r\n1 select <pkg> file\r\n2 click <start>\r\n\r\n\r\n";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("宋体", 11F);
            this.label3.Location = new System.Drawing.Point(36, 45);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(39, 15);
            this.label3.TabIndex = 9;
            this.label3.Text = "Port";
            // 
            // cmboxComport
            // 
            this.cmboxComport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmboxComport.Font = new System.Drawing.Font("宋体", 11F);
            this.cmboxComport.FormattingEnabled = true;
            this.cmboxComport.Location = new System.Drawing.Point(81, 42);
            this.cmboxComport.Name = "cmboxComport";
            this.cmboxComport.Size = new System.Drawing.Size(120, 23);
            this.cmboxComport.TabIndex = 10;
            this.cmboxComport.DropDown += new System.EventHandler(this.cmboxComport_DropDown);
            this.cmboxComport.SelectedIndexChanged += new System.EventHandler(this.cmboxComport_SelectedIndexChanged);
            // 
            // txtBoxPortInfo
            // 
            this.txtBoxPortInfo.BackColor = System.Drawing.SystemColors.Window;
            this.txtBoxPortInfo.Location = new System.Drawing.Point(207, 42);
            this.txtBoxPortInfo.Multiline = true;
            this.txtBoxPortInfo.Name = "txtBoxPortInfo";
            this.txtBoxPortInfo.ReadOnly = true;
            this.txtBoxPortInfo.Size = new System.Drawing.Size(528, 69);
            this.txtBoxPortInfo.TabIndex = 11;
            // 
            // lstview_device_tbl
            // 
            this.lstview_device_tbl.GridLines = true;
            this.lstview_device_tbl.Location = new System.Drawing.Point(110, 340);
            this.lstview_device_tbl.Name = "lstview_device_tbl";
            this.lstview_device_tbl.Size = new System.Drawing.Size(359, 10);
            this.lstview_device_tbl.TabIndex = 5;
            this.lstview_device_tbl.UseCompatibleStateImageBehavior = false;
            this.lstview_device_tbl.View = System.Windows.Forms.View.Details;
            // 
            // richTextLog
            // 
            this.richTextLog.BackColor = System.Drawing.SystemColors.Window;
            this.richTextLog.Location = new System.Drawing.Point(12, 378);
            this.richTextLog.MaxLength = 40960;
            this.richTextLog.Name = "richTextLog";
            this.richTextLog.ReadOnly = true;
            this.richTextLog.Size = new System.Drawing.Size(647, 10);
            this.richTextLog.TabIndex = 12;
            this.richTextLog.Text = "";
            // 
            // btnCancel
            // 
            this.btnCancel.Enabled = false;
            this.btnCancel.Font = new System.Drawing.Font("宋体", 11F);
            this.btnCancel.Location = new System.Drawing.Point(741, 81);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(132, 30);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Visible = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // panelLog
            // 
            this.panelLog.Font = new System.Drawing.Font("宋体", 8F);
            this.panelLog.Location = new System.Drawing.Point(2, 117);
            this.panelLog.Name = "panelLog";
            this.panelLog.Size = new System.Drawing.Size(671, 327);
            this.panelLog.TabIndex = 14;
            // 
            // btnClearLog
            // 
            this.btnClearLog.Location = new System.Drawing.Point(682, 416);
            this.btnClearLog.Name = "btnClearLog";
            this.btnClearLog.Size = new System.Drawing.Size(189, 28);
            this.btnClearLog.TabIndex = 15;
            this.btnClearLog.Text = "clear log";
            this.btnClearLog.UseVisualStyleBackColor = true;
            this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = global::upgrade_tool.Properties.Resources.cdc;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Location = new System.Drawing.Point(679, 210);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(190, 190);
            this.pictureBox1.TabIndex = 16;
            this.pictureBox1.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Bold);
            this.label4.Location = new System.Drawing.Point(676, 174);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(0, 15);
            this.label4.TabIndex = 17;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("宋体", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label5.Location = new System.Drawing.Point(679, 174);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(187, 30);
            this.label5.TabIndex = 18;
            this.label5.Text = "setting code:\r\n     [switch to cdc]";
            // 
            // upgrade_tool_main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(883, 456);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnClearLog);
            this.Controls.Add(this.panelLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.richTextLog);
            this.Controls.Add(this.txtBoxPortInfo);
            this.Controls.Add(this.cmboxComport);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtBoxFwFile);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lstview_device_tbl);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnLoadFile);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "upgrade_tool_main";
            this.Text = " 固件升级工具";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.upgrade_tool_main_FormClosed);
            this.Load += new System.EventHandler(this.upgrade_tool_main_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
