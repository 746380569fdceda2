namespace DebugTool
{
    partial class FormCmdEdit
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
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.chkbox_is_hex = new System.Windows.Forms.CheckBox();
            this.btnSendCmd = new System.Windows.Forms.Button();
            this.richTextCmd = new System.Windows.Forms.RichTextBox();
            this.radioProtoNo = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.radioProtoCrown = new System.Windows.Forms.RadioButton();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkbox_is_hex
            // 
            this.chkbox_is_hex.AutoSize = true;
            this.chkbox_is_hex.Location = new System.Drawing.Point(264, 419);
            this.chkbox_is_hex.Name = "chkbox_is_hex";
            this.chkbox_is_hex.Size = new System.Drawing.Size(42, 16);
            this.chkbox_is_hex.TabIndex = 35;
            this.chkbox_is_hex.Text = "HEX";
            this.chkbox_is_hex.UseVisualStyleBackColor = true;
            // 
            // btnSendCmd
            // 
            this.btnSendCmd.Font = new System.Drawing.Font("宋体", 12F);
            this.btnSendCmd.Location = new System.Drawing.Point(12, 394);
            this.btnSendCmd.Name = "btnSendCmd";
            this.btnSendCmd.Size = new System.Drawing.Size(138, 41);
            this.btnSendCmd.TabIndex = 34;
            this.btnSendCmd.Text = "Save";
            this.btnSendCmd.UseVisualStyleBackColor = true;
            this.btnSendCmd.Click += new System.EventHandler(this.btnSendCmd_Click);
            // 
            // richTextCmd
            // 
            this.richTextCmd.DetectUrls = false;
            this.richTextCmd.Location = new System.Drawing.Point(12, 12);
            this.richTextCmd.MaxLength = 4096;
            this.richTextCmd.Name = "richTextCmd";
            this.richTextCmd.Size = new System.Drawing.Size(472, 362);
            this.richTextCmd.TabIndex = 33;
            this.richTextCmd.Text = "";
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
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.radioProtoNo);
            this.groupBox3.Controls.Add(this.radioProtoCrown);
            this.groupBox3.Location = new System.Drawing.Point(342, 380);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(142, 55);
            this.groupBox3.TabIndex = 36;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Protocol type";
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
            // FormCmdEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(491, 443);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.chkbox_is_hex);
            this.Controls.Add(this.btnSendCmd);
            this.Controls.Add(this.richTextCmd);
            this.Name = "FormCmdEdit";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Form2";
            this.Load += new System.EventHandler(this.FormCmdEdit_Load);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.CheckBox chkbox_is_hex;
        private System.Windows.Forms.Button btnSendCmd;
        private System.Windows.Forms.RichTextBox richTextCmd;
        private System.Windows.Forms.RadioButton radioProtoNo;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RadioButton radioProtoCrown;
    }
}
