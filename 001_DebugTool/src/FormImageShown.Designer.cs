using System;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;

namespace DebugTool
{
    partial class FormImageShown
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
            this.picboxShow = new System.Windows.Forms.PictureBox();
            this.btnPass = new System.Windows.Forms.Button();
            this.btnFail = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picboxShow)).BeginInit();
            this.SuspendLayout();
            // 
            // picboxShow
            // 
            this.picboxShow.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.picboxShow.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picboxShow.Location = new System.Drawing.Point(13, 12);
            this.picboxShow.Name = "picboxShow";
            this.picboxShow.Size = new System.Drawing.Size(798, 454);
            this.picboxShow.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picboxShow.TabIndex = 0;
            this.picboxShow.TabStop = false;
            // 
            // btnPass
            // 
            this.btnPass.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnPass.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.btnPass.Location = new System.Drawing.Point(102, 472);
            this.btnPass.Name = "btnPass";
            this.btnPass.Size = new System.Drawing.Size(190, 40);
            this.btnPass.TabIndex = 2;
            this.btnPass.Text = "SUCCESS";
            this.btnPass.UseVisualStyleBackColor = false;
            this.btnPass.Visible = false;
            this.btnPass.Click += new System.EventHandler(this.btnPass_Click);
            this.btnPass.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FormImageShown_KeyPress);
            // 
            // btnFail
            // 
            this.btnFail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFail.BackColor = System.Drawing.Color.Red;
            this.btnFail.Location = new System.Drawing.Point(535, 472);
            this.btnFail.Name = "btnFail";
            this.btnFail.Size = new System.Drawing.Size(189, 40);
            this.btnFail.TabIndex = 3;
            this.btnFail.Text = "FAILURE";
            this.btnFail.UseVisualStyleBackColor = false;
            this.btnFail.Visible = false;
            this.btnFail.Click += new System.EventHandler(this.btnFail_Click);
            this.btnFail.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FormImageShown_KeyPress);
            // 
            // FormImageShown
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(823, 542);
            this.Controls.Add(this.btnFail);
            this.Controls.Add(this.btnPass);
            this.Controls.Add(this.picboxShow);
            this.MinimizeBox = false;
            this.Name = "FormImageShown";
            this.Text = "FormImageShown";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormImageShown_FormClosing);
            this.Load += new System.EventHandler(this.FormImageShown_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FormImageShown_KeyPress);
            ((System.ComponentModel.ISupportInitialize)(this.picboxShow)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox picboxShow;
        private string m_title;
        private Bitmap bitmap;
        private System.Windows.Forms.Button btnPass;
        private System.Windows.Forms.Button btnFail;
    }
}
