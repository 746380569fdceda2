using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DebugTool
{
    partial class FormFileView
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
            this.treeview_image_list = new System.Windows.Forms.TreeView();
            this.bitmap_img_show = new System.Windows.Forms.PictureBox();
            this.label_filename = new System.Windows.Forms.Label();
            this.checkBox_decode_Img = new System.Windows.Forms.CheckBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.btn_save_as_only = new System.Windows.Forms.Button();
            this.btn_test_add = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.bitmap_img_show)).BeginInit();
            this.SuspendLayout();
            // 
            // treeview_image_list
            // 
            this.treeview_image_list.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.treeview_image_list.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeview_image_list.FullRowSelect = true;
            this.treeview_image_list.HideSelection = false;
            this.treeview_image_list.Location = new System.Drawing.Point(2, 2);
            this.treeview_image_list.Name = "treeview_image_list";
            this.treeview_image_list.Size = new System.Drawing.Size(265, 426);
            this.treeview_image_list.TabIndex = 0;
            this.treeview_image_list.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeview_image_list_BeforeExpand);
            this.treeview_image_list.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeview_image_list_AfterSelect);
            // 
            // bitmap_img_show
            // 
            this.bitmap_img_show.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bitmap_img_show.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.bitmap_img_show.Location = new System.Drawing.Point(273, 17);
            this.bitmap_img_show.MinimumSize = new System.Drawing.Size(60, 60);
            this.bitmap_img_show.Name = "bitmap_img_show";
            this.bitmap_img_show.Size = new System.Drawing.Size(530, 411);
            this.bitmap_img_show.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.bitmap_img_show.TabIndex = 2;
            this.bitmap_img_show.TabStop = false;
            this.bitmap_img_show.Click += new System.EventHandler(this.bitmap_img_show_Click);
            this.bitmap_img_show.DoubleClick += new System.EventHandler(this.bitmap_img_show_DoubleClick);
            // 
            // label_filename
            // 
            this.label_filename.AutoSize = true;
            this.label_filename.BackColor = System.Drawing.SystemColors.Info;
            this.label_filename.Location = new System.Drawing.Point(273, 2);
            this.label_filename.Name = "label_filename";
            this.label_filename.Size = new System.Drawing.Size(101, 12);
            this.label_filename.TabIndex = 2;
            this.label_filename.Text = "no file selected";
            // 
            // checkBox_decode_Img
            // 
            this.checkBox_decode_Img.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBox_decode_Img.AutoSize = true;
            this.checkBox_decode_Img.Location = new System.Drawing.Point(2, 486);
            this.checkBox_decode_Img.Margin = new System.Windows.Forms.Padding(2);
            this.checkBox_decode_Img.Name = "checkBox_decode_Img";
            this.checkBox_decode_Img.Size = new System.Drawing.Size(96, 16);
            this.checkBox_decode_Img.TabIndex = 37;
            this.checkBox_decode_Img.Text = "Decode image";
            this.checkBox_decode_Img.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.Location = new System.Drawing.Point(2, 434);
            this.textBox1.MinimumSize = new System.Drawing.Size(30, 30);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(801, 42);
            this.textBox1.TabIndex = 38;
            // 
            // btn_save_as_only
            // 
            this.btn_save_as_only.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_save_as_only.Location = new System.Drawing.Point(103, 482);
            this.btn_save_as_only.Name = "btn_save_as_only";
            this.btn_save_as_only.Size = new System.Drawing.Size(112, 23);
            this.btn_save_as_only.TabIndex = 39;
            this.btn_save_as_only.Text = "save as ONLY-Y";
            this.btn_save_as_only.UseVisualStyleBackColor = true;
            this.btn_save_as_only.Click += new System.EventHandler(this.btn_save_as_only_Click);
            // 
            // btn_test_add
            // 
            this.btn_test_add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_test_add.Location = new System.Drawing.Point(233, 482);
            this.btn_test_add.Name = "btn_test_add";
            this.btn_test_add.Size = new System.Drawing.Size(96, 23);
            this.btn_test_add.TabIndex = 2;
            this.btn_test_add.Text = "btn_test_add";
            this.btn_test_add.UseVisualStyleBackColor = true;
            this.btn_test_add.Visible = false;
            this.btn_test_add.Click += new System.EventHandler(this.btn_test_add_Click);
            // 
            // FormFileView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(815, 507);
            this.Controls.Add(this.btn_save_as_only);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.checkBox_decode_Img);
            this.Controls.Add(this.btn_test_add);
            this.Controls.Add(this.label_filename);
            this.Controls.Add(this.bitmap_img_show);
            this.Controls.Add(this.treeview_image_list);
            this.Name = "FormFileView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FormFileView";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.FormFileView_Load);
            ((System.ComponentModel.ISupportInitialize)(this.bitmap_img_show)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TreeView treeview_image_list;
        private System.Windows.Forms.PictureBox bitmap_img_show;
        private System.Windows.Forms.Label label_filename;
        private System.Windows.Forms.CheckBox checkBox_decode_Img;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button btn_save_as_only;
        private System.Windows.Forms.Button btn_test_add;
        private FormImageShown dlg_img_show;
    }
}
