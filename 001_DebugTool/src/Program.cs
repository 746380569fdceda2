/*
 * Starts the Windows Forms application on an STA thread and runs Form1 as its main window until
 * closed.
 */
using System;
using System.Windows.Forms;

namespace DebugTool
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
