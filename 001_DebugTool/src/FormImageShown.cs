/*
 * Shows one bitmap zoomed in a picture box under a title, in a window that is hidden rather than
 * closed so its owner can show it again. Enter and '+' set DialogResult to OK or Cancel and hide
 * the window.
 */
using System;
using System.Drawing;

using System.Windows.Forms;

namespace DebugTool
{
    public partial class FormImageShown : Form
    {
        public FormImageShown()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// A null title shows as "NULL". The bitmap is stored and displayed by reference.
        /// </summary>
        public void set_shown_info(string title, Bitmap bm)
        {
            m_title = title;
            bitmap = bm;

            if (m_title != null)
            {
                this.Text = title;
            }
            else
            {
                this.Text = "NULL";
            }

            picboxShow.Image = this.bitmap;

        }

        private void FormImageShown_Load(object sender, EventArgs e)
        {
            this.BringToFront();
        }


        private void btnPass_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void btnFail_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Wired to the form and to both buttons, so the keys work whether the form or either
        /// button has focus. Other keys are left unhandled.
        /// </summary>
        private void FormImageShown_KeyPress(object sender, KeyPressEventArgs e)
        {
            Console.WriteLine("key press event:" + e.KeyChar.ToString());
            if(e.KeyChar == '\r')
            {
                Console.WriteLine("return pressed");
                this.DialogResult = DialogResult.OK;
                this.Hide();
                e.Handled = true;
            }
            else if(e.KeyChar == '+')
            {
                Console.WriteLine("ADD pressed");
                this.DialogResult = DialogResult.Cancel;
                this.Hide();
                e.Handled = true;  
            }
        }

        private void FormImageShown_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.Hide();
            // Every close request is cancelled, whatever its reason, and the window is hidden
            // instead.
            e.Cancel = true;
      
        }

    }
}
