using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace DebugTool
{
    public partial class FormPortSeting : Form
    {
        // The dialog's own port object. The caller copies from it only after DialogResult.OK.
        private SerialPort m_port = new SerialPort();

        public FormPortSeting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the current settings into the dialog's own object; the controls are filled from
        /// it in Load.
        /// </summary>
        public void SetInitPortInfo(SerialPort port)
        {
            m_port.PortName = port.PortName;
            m_port.BaudRate = port.BaudRate;
            m_port.DataBits = port.DataBits;
            m_port.StopBits = port.StopBits;
            m_port.Parity = port.Parity;
        }

        /// <summary>
        /// Returns the dialog's own object, which OK fills with the chosen settings.
        /// </summary>
        public SerialPort GetPortInfo()
        {
            return m_port;
        }

        private void FormPortSeting_Load(object sender, EventArgs e)
        {
            label_port_name.Text = m_port.PortName;

            cmbBaudRate.Items.AddRange(new object[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600 });
            // A saved rate that is not in the list is added, so it can be kept.
            if (!cmbBaudRate.Items.Contains(m_port.BaudRate))
            {
                cmbBaudRate.Items.Add(m_port.BaudRate);
            }
            cmbBaudRate.SelectedItem = m_port.BaudRate;

            cmbDataBits.Items.AddRange(new object[] { 5, 6, 7, 8 });
            cmbDataBits.SelectedItem = m_port.DataBits;

            cmbStopBits.Items.AddRange(new object[] { StopBits.One, StopBits.OnePointFive, StopBits.Two });
            cmbStopBits.SelectedItem = m_port.StopBits;

            cmbParity.Items.AddRange(new object[] { Parity.None, Parity.Odd, Parity.Even, Parity.Mark, Parity.Space });
            cmbParity.SelectedItem = m_port.Parity;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            m_port.BaudRate = (int)cmbBaudRate.SelectedItem;
            m_port.DataBits = (int)cmbDataBits.SelectedItem;
            m_port.StopBits = (StopBits)cmbStopBits.SelectedItem;
            m_port.Parity = (Parity)cmbParity.SelectedItem;

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
