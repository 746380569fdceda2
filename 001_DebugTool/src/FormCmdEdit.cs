/*
 * Edits one user command in a dialog. The load handler copies a CmdUserItem's string type,
 * protocol type and text into the HEX box, the two protocol radios and the text box. Save builds a
 * fresh item from those controls, sets DialogResult to OK and closes the form, and the caller then
 * reads the result through GetCmdItem.
 */
using System;
using System.Windows.Forms;

namespace DebugTool
{
    public partial class FormCmdEdit : Form
    {
        private CmdUserItem m_cmd;
        public FormCmdEdit()
        {
            InitializeComponent();
        }

        public FormCmdEdit(CmdUserItem cmdItem)
        {
            m_cmd = cmdItem;
            InitializeComponent();
        }

        private void FormCmdEdit_Load(object sender, EventArgs e)
        {
            // With no item passed to the constructor, a default CmdUserItem supplies the initial
            // control states.
            if (m_cmd == null)
            {
                m_cmd = new CmdUserItem();

            }

            if (m_cmd.eCmdStrType == CmdUserStrType.E_CMD_STR_TYPE_HEX)
            {
                chkbox_is_hex.Checked = true;
            }
            else
            {
                chkbox_is_hex.Checked = false;
            }

            if (m_cmd.eCmdProtoType == CmdUserProtoType.E_CMD_PROTO_CROWN)
            {
                radioProtoCrown.Checked = true;
                radioProtoNo.Checked = false;
            }
            else
            {
                radioProtoCrown.Checked = false;
                radioProtoNo.Checked = true;

            }

            richTextCmd.Clear();
            richTextCmd.Text = m_cmd.strCmd;


        }

        private void btnSendCmd_Click(object sender, EventArgs e)
        {
            // Save fills a new object rather than the one given to the constructor, so that item
            // is left unchanged.
            m_cmd = new CmdUserItem();

            if (chkbox_is_hex.Checked)
            {
                m_cmd.eCmdStrType = CmdUserStrType.E_CMD_STR_TYPE_HEX;
            }
            else
            {
                m_cmd.eCmdStrType = CmdUserStrType.E_CMD_STR_TYPE_STRING;
            }

            if (radioProtoCrown.Checked)
            {
                m_cmd.eCmdProtoType = CmdUserProtoType.E_CMD_PROTO_CROWN;
            }
            else
            {
                m_cmd.eCmdProtoType = CmdUserProtoType.E_CMD_PROTO_RAW;
            }

            m_cmd.strCmd = richTextCmd.Text;

            this.DialogResult = DialogResult.OK;
            this.Close();

        }

        /// <summary>
        /// Returns the item built by Save, or else whatever the constructor or load handler set,
        /// which is null if neither ran with an item.
        /// </summary>
        public CmdUserItem GetCmdItem()
        {
            return m_cmd;
        }

      
    }
}
