namespace DebugTool
{
    partial class Form1
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnPortOpen = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbPortList = new System.Windows.Forms.ComboBox();
            this.btnPortSetting = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelComInfo = new System.Windows.Forms.Label();
            this.ComboxImgList = new System.Windows.Forms.ComboBox();
            this.timer10ms = new System.Windows.Forms.Timer(this.components);
            this.richTextCmd = new System.Windows.Forms.RichTextBox();
            this.btnSendCmd = new System.Windows.Forms.Button();
            this.chkbox_is_hex = new System.Windows.Forms.CheckBox();
            this.timer500 = new System.Windows.Forms.Timer(this.components);
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.radioProtoNo = new System.Windows.Forms.RadioButton();
            this.radioProtoCrown = new System.Windows.Forms.RadioButton();
            this.listBox_CmdList = new System.Windows.Forms.ListBox();
            this.btnSndListCmd = new System.Windows.Forms.Button();
            this.btnAddCmd = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.groupbox_cmd_list = new System.Windows.Forms.GroupBox();
            this.ss_bar = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tSSL_rx_state = new System.Windows.Forms.ToolStripStatusLabel();
            this.splitContainer_log = new System.Windows.Forms.SplitContainer();
            this.panel_img_viewer = new System.Windows.Forms.Panel();
            this.btn_open_log = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupbox_cmd_list.SuspendLayout();
            this.ss_bar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer_log)).BeginInit();
            this.splitContainer_log.SuspendLayout();
            this.panel_img_viewer.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnPortOpen
            // 
            this.btnPortOpen.Font = new System.Drawing.Font("Arial", 9F);
            this.btnPortOpen.Location = new System.Drawing.Point(309, 11);
            this.btnPortOpen.Name = "btnPortOpen";
            this.btnPortOpen.Size = new System.Drawing.Size(118, 50);
            this.btnPortOpen.TabIndex = 0;
            this.btnPortOpen.Text = "Open serial port";
            this.btnPortOpen.UseVisualStyleBackColor = true;
            this.btnPortOpen.Click += new System.EventHandler(this.btnPortOpen_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 9F);
            this.label1.Location = new System.Drawing.Point(7, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 15);
            this.label1.TabIndex = 2;
            this.label1.Text = "number：";
            // 
            // cmbPortList
            // 
            this.cmbPortList.AllowDrop = true;
            this.cmbPortList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPortList.Font = new System.Drawing.Font("Arial", 9F);
            this.cmbPortList.FormattingEnabled = true;
            this.cmbPortList.Location = new System.Drawing.Point(69, 16);
            this.cmbPortList.Name = "cmbPortList";
            this.cmbPortList.Size = new System.Drawing.Size(234, 23);
            this.cmbPortList.TabIndex = 3;
            this.cmbPortList.DropDown += new System.EventHandler(this.cmbPortList_DropDown);
            this.cmbPortList.SelectedIndexChanged += new System.EventHandler(this.cmbPortList_SelectedIndexChanged);
            // 
            // btnPortSetting
            // 
            this.btnPortSetting.Font = new System.Drawing.Font("Arial", 9F);
            this.btnPortSetting.Location = new System.Drawing.Point(433, 11);
            this.btnPortSetting.Name = "btnPortSetting";
            this.btnPortSetting.Size = new System.Drawing.Size(131, 50);
            this.btnPortSetting.TabIndex = 5;
            this.btnPortSetting.Text = "Serial port settings";
            this.btnPortSetting.UseVisualStyleBackColor = true;
            this.btnPortSetting.Click += new System.EventHandler(this.btnPortSetting_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnPortSetting);
            this.groupBox1.Controls.Add(this.cmbPortList);
            this.groupBox1.Controls.Add(this.btnPortOpen);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.labelComInfo);
            this.groupBox1.Font = new System.Drawing.Font("Arial", 9F);
            this.groupBox1.Location = new System.Drawing.Point(2, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(574, 77);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Port Settings";
            // 
            // labelComInfo
            // 
            this.labelComInfo.AutoSize = true;
            this.labelComInfo.Font = new System.Drawing.Font("Arial", 9F);
            this.labelComInfo.Location = new System.Drawing.Point(6, 50);
            this.labelComInfo.Name = "labelComInfo";
            this.labelComInfo.Size = new System.Drawing.Size(101, 15);
            this.labelComInfo.TabIndex = 7;
            this.labelComInfo.Text = "115200,1,8,None";
            // 
            // ComboxImgList
            // 
            this.ComboxImgList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboxImgList.Font = new System.Drawing.Font("Arial", 12F);
            this.ComboxImgList.FormattingEnabled = true;
            this.ComboxImgList.Location = new System.Drawing.Point(-55, 94);
            this.ComboxImgList.Name = "ComboxImgList";
            this.ComboxImgList.Size = new System.Drawing.Size(133, 26);
            this.ComboxImgList.TabIndex = 14;
            this.ComboxImgList.SelectedIndexChanged += new System.EventHandler(this.ComboxImgList_SelectedIndexChanged);
            // 
            // timer10ms
            // 
            this.timer10ms.Interval = 10;
            this.timer10ms.Tick += new System.EventHandler(this.timer10ms_Tick);
            // 
            // richTextCmd
            // 
            this.richTextCmd.Location = new System.Drawing.Point(670, 34);
            this.richTextCmd.MaxLength = 128;
            this.richTextCmd.Name = "richTextCmd";
            this.richTextCmd.Size = new System.Drawing.Size(88, 37);
            this.richTextCmd.TabIndex = 29;
            this.richTextCmd.Text = "";
            // 
            // btnSendCmd
            // 
            this.btnSendCmd.Font = new System.Drawing.Font("Arial", 12F);
            this.btnSendCmd.Location = new System.Drawing.Point(670, 79);
            this.btnSendCmd.Name = "btnSendCmd";
            this.btnSendCmd.Size = new System.Drawing.Size(76, 41);
            this.btnSendCmd.TabIndex = 30;
            this.btnSendCmd.Text = "send";
            this.btnSendCmd.UseVisualStyleBackColor = true;
            this.btnSendCmd.Click += new System.EventHandler(this.btnSendCmd_Click);
            // 
            // chkbox_is_hex
            // 
            this.chkbox_is_hex.AutoSize = true;
            this.chkbox_is_hex.Location = new System.Drawing.Point(752, 84);
            this.chkbox_is_hex.Name = "chkbox_is_hex";
            this.chkbox_is_hex.Size = new System.Drawing.Size(42, 16);
            this.chkbox_is_hex.TabIndex = 32;
            this.chkbox_is_hex.Text = "hex";
            this.chkbox_is_hex.UseVisualStyleBackColor = true;
            // 
            // timer500
            // 
            this.timer500.Tick += new System.EventHandler(this.timer500_Tick);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.radioProtoNo);
            this.groupBox3.Controls.Add(this.radioProtoCrown);
            this.groupBox3.Location = new System.Drawing.Point(830, 79);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(142, 55);
            this.groupBox3.TabIndex = 33;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Protocol type";
            // 
            // radioProtoNo
            // 
            this.radioProtoNo.AutoSize = true;
            this.radioProtoNo.Location = new System.Drawing.Point(66, 22);
            this.radioProtoNo.Name = "radioProtoNo";
            this.radioProtoNo.Size = new System.Drawing.Size(71, 16);
            this.radioProtoNo.TabIndex = 1;
            this.radioProtoNo.TabStop = true;
            this.radioProtoNo.Text = "NoProtol";
            this.radioProtoNo.UseVisualStyleBackColor = true;
            // 
            // radioProtoCrown
            // 
            this.radioProtoCrown.AutoSize = true;
            this.radioProtoCrown.Location = new System.Drawing.Point(6, 22);
            this.radioProtoCrown.Name = "radioProtoCrown";
            this.radioProtoCrown.Size = new System.Drawing.Size(53, 16);
            this.radioProtoCrown.TabIndex = 0;
            this.radioProtoCrown.TabStop = true;
            this.radioProtoCrown.Text = "Crown";
            this.radioProtoCrown.UseVisualStyleBackColor = true;
            // 
            // listBox_CmdList
            // 
            this.listBox_CmdList.AllowDrop = true;
            this.listBox_CmdList.Dock = System.Windows.Forms.DockStyle.Top;
            this.listBox_CmdList.Font = new System.Drawing.Font("Arial", 9F);
            this.listBox_CmdList.FormattingEnabled = true;
            this.listBox_CmdList.ItemHeight = 15;
            this.listBox_CmdList.Location = new System.Drawing.Point(2, 16);
            this.listBox_CmdList.Name = "listBox_CmdList";
            this.listBox_CmdList.Size = new System.Drawing.Size(326, 349);
            this.listBox_CmdList.TabIndex = 34;
            this.listBox_CmdList.DragDrop += new System.Windows.Forms.DragEventHandler(this.listBox_CmdList_DragDrop);
            this.listBox_CmdList.DragEnter += new System.Windows.Forms.DragEventHandler(this.listBox_CmdList_DragEnter);
            this.listBox_CmdList.DragOver += new System.Windows.Forms.DragEventHandler(this.listBox_CmdList_DragOver);
            this.listBox_CmdList.DoubleClick += new System.EventHandler(this.listBox_CmdList_DoubleClick);
            this.listBox_CmdList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBox_CmdList_MouseDown);
            // 
            // btnSndListCmd
            // 
            this.btnSndListCmd.Font = new System.Drawing.Font("Arial", 10F);
            this.btnSndListCmd.Location = new System.Drawing.Point(582, 10);
            this.btnSndListCmd.Name = "btnSndListCmd";
            this.btnSndListCmd.Size = new System.Drawing.Size(76, 27);
            this.btnSndListCmd.TabIndex = 35;
            this.btnSndListCmd.Text = "Send command";
            this.btnSndListCmd.UseVisualStyleBackColor = true;
            this.btnSndListCmd.Click += new System.EventHandler(this.btnSndListCmd_Click);
            // 
            // btnAddCmd
            // 
            this.btnAddCmd.Font = new System.Drawing.Font("Arial", 10F);
            this.btnAddCmd.Location = new System.Drawing.Point(582, 56);
            this.btnAddCmd.Name = "btnAddCmd";
            this.btnAddCmd.Size = new System.Drawing.Size(76, 27);
            this.btnAddCmd.TabIndex = 36;
            this.btnAddCmd.Text = "Add command";
            this.btnAddCmd.UseVisualStyleBackColor = true;
            this.btnAddCmd.Click += new System.EventHandler(this.btnAddCmd_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label6.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label6.Location = new System.Drawing.Point(2, 372);
            this.label6.Margin = new System.Windows.Forms.Padding(0);
            this.label6.Name = "label6";
            this.label6.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
            this.label6.Size = new System.Drawing.Size(236, 29);
            this.label6.TabIndex = 38;
            this.label6.Text = "1.Drag the item to sort the items\r\n2.Double click to edit";
            // 
            // groupbox_cmd_list
            // 
            this.groupbox_cmd_list.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupbox_cmd_list.Controls.Add(this.listBox_CmdList);
            this.groupbox_cmd_list.Controls.Add(this.label6);
            this.groupbox_cmd_list.Controls.Add(this.ComboxImgList);
            this.groupbox_cmd_list.Location = new System.Drawing.Point(668, 2);
            this.groupbox_cmd_list.Margin = new System.Windows.Forms.Padding(2);
            this.groupbox_cmd_list.Name = "groupbox_cmd_list";
            this.groupbox_cmd_list.Padding = new System.Windows.Forms.Padding(2);
            this.groupbox_cmd_list.Size = new System.Drawing.Size(330, 403);
            this.groupbox_cmd_list.TabIndex = 39;
            this.groupbox_cmd_list.TabStop = false;
            this.groupbox_cmd_list.Text = "Command";
            // 
            // ss_bar
            // 
            this.ss_bar.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.ss_bar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel2,
            this.tSSL_rx_state});
            this.ss_bar.Location = new System.Drawing.Point(0, 627);
            this.ss_bar.Name = "ss_bar";
            this.ss_bar.Padding = new System.Windows.Forms.Padding(1, 0, 10, 0);
            this.ss_bar.Size = new System.Drawing.Size(1008, 22);
            this.ss_bar.TabIndex = 40;
            this.ss_bar.Text = "statusStrip_main";
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(90, 17);
            this.toolStripStatusLabel2.Text = "receive status:";
            // 
            // tSSL_rx_state
            // 
            this.tSSL_rx_state.Name = "tSSL_rx_state";
            this.tSSL_rx_state.Size = new System.Drawing.Size(40, 17);
            this.tSSL_rx_state.Text = "None";
            // 
            // splitContainer_log
            // 
            this.splitContainer_log.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer_log.Location = new System.Drawing.Point(2, 412);
            this.splitContainer_log.Name = "splitContainer_log";
            // 
            // splitContainer_log.Panel1
            // 
            this.splitContainer_log.Panel1.Resize += new System.EventHandler(this.splitContainer1_Panel1_Resize);
            // 
            // splitContainer_log.Panel2
            // 
            this.splitContainer_log.Panel2.Resize += new System.EventHandler(this.splitContainer1_Panel2_Resize);
            this.splitContainer_log.Size = new System.Drawing.Size(996, 212);
            this.splitContainer_log.SplitterDistance = 663;
            this.splitContainer_log.TabIndex = 44;
            // 
            // panel_img_viewer
            // 
            this.panel_img_viewer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel_img_viewer.Controls.Add(this.btn_open_log);
            this.panel_img_viewer.Location = new System.Drawing.Point(5, 101);
            this.panel_img_viewer.Name = "panel_img_viewer";
            this.panel_img_viewer.Size = new System.Drawing.Size(653, 296);
            this.panel_img_viewer.TabIndex = 45;
            // 
            // btn_open_log
            // 
            this.btn_open_log.Location = new System.Drawing.Point(523, 224);
            this.btn_open_log.Name = "btn_open_log";
            this.btn_open_log.Size = new System.Drawing.Size(105, 35);
            this.btn_open_log.TabIndex = 4;
            this.btn_open_log.Text = "Parse the log file";
            this.btn_open_log.UseVisualStyleBackColor = true;
            this.btn_open_log.Click += new System.EventHandler(this.btn_open_log_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 649);
            this.Controls.Add(this.panel_img_viewer);
            this.Controls.Add(this.splitContainer_log);
            this.Controls.Add(this.groupbox_cmd_list);
            this.Controls.Add(this.ss_bar);
            this.Controls.Add(this.btnAddCmd);
            this.Controls.Add(this.btnSndListCmd);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.richTextCmd);
            this.Controls.Add(this.btnSendCmd);
            this.Controls.Add(this.chkbox_is_hex);
            this.Controls.Add(this.groupBox3);
            this.MinimumSize = new System.Drawing.Size(1024, 688);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "debug_tool V00.01";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupbox_cmd_list.ResumeLayout(false);
            this.groupbox_cmd_list.PerformLayout();
            this.ss_bar.ResumeLayout(false);
            this.ss_bar.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer_log)).EndInit();
            this.splitContainer_log.ResumeLayout(false);
            this.panel_img_viewer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


        private System.Windows.Forms.Button btnPortOpen;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbPortList;
        private System.Windows.Forms.Button btnPortSetting;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox ComboxImgList;
        private System.Windows.Forms.Timer timer10ms;
        private System.Windows.Forms.Label labelComInfo;
        private System.Windows.Forms.RichTextBox richTextCmd;
        private System.Windows.Forms.Button btnSendCmd;
        private System.Windows.Forms.CheckBox chkbox_is_hex;
        private System.Windows.Forms.Timer timer500;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RadioButton radioProtoNo;
        private System.Windows.Forms.RadioButton radioProtoCrown;
        private System.Windows.Forms.ListBox listBox_CmdList;
        private System.Windows.Forms.Button btnSndListCmd;
        private System.Windows.Forms.Button btnAddCmd;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupbox_cmd_list;
        private System.Windows.Forms.StatusStrip ss_bar;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripStatusLabel tSSL_rx_state;
        private System.Windows.Forms.SplitContainer splitContainer_log;
        private System.Windows.Forms.Panel panel_img_viewer;
        private System.Windows.Forms.Button btn_open_log;

        private class ListPortNameItem
        {
            //属性  这些属性可以访问类中的私有字段  
            public string strId { get; set; }
            public string strName { get; set; }
            public ListPortNameItem(string portNum, string strName)
            {
                this.strId = portNum;
                this.strName = strName;
            }
        }
    }
}
