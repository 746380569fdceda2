/*
 * Shared parts of the upgrade threads. It holds the event argument types for progress and quit
 * reports, and public start overloads that set fw_file and m_port_name before calling the subclass
 * start. It also finds a firmware file in the working directory, computes CRC-32, tracks
 * trace-status changes and pushes progress to listeners through UpDateEvent.
 */
using System;

using System.IO.Ports;
using Helpers;
using upgrade_tool.boot_protocol;
using Force.Crc32;

namespace upgrade_tool
{
    public class   pnp_dispatcher_event_args:EventArgs
    {
        public int curr_status = -1;
        public string trace_info = "";
    }


    public class ThreadQuitEventArgs : EventArgs
    {
        public upgrade_result_t e_result;
        public ThreadQuitEventArgs(upgrade_result_t e_res)
        {
            e_result = e_res;
        }
    }



    abstract partial class  UpgradeThreadBase
    {
        /// <summary>
        /// Returns the name, not the path, of the .fw file in the current directory with the latest
        /// LastAccessTime, or an empty string if there is none. A file wins only with a strictly
        /// later time, so on a tie the first listed file is kept. For example, a.fw accessed before
        /// b.fw gives b.fw.
        /// </summary>
        protected String GetLatestUpgradeFilename()
        {
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(System.Environment.CurrentDirectory);
            System.IO.FileInfo[] file =dir.GetFiles();
            String tUpgradeFilename = "";
            long tLastUpgradeFileTimeStamp = 0;
            for (int i = 0; i < file.Length; i++)
            {
                if (file[i].Name.EndsWith(".fw") == true)
                {
                    if (file[i].LastAccessTime.ToFileTime() > tLastUpgradeFileTimeStamp)
                    {
                        tUpgradeFilename = file[i].Name;
                        tLastUpgradeFileTimeStamp = file[i].LastAccessTime.ToFileTime();
                    }
                }
            }
            return tUpgradeFilename;

        }

        private LogHelper mport_log;
        protected LogHelper util_mport_log
        {
            get { return mport_log; }
            set { mport_log = value; }
        }

        public event EventHandler threadquitevent;
        public event EventHandler<pnp_dispatcher_event_args> UpDateEvent;



        public SerialPort util_m_serial
        {
            get { return m_serial; }
            set { m_serial = value; }
        }

        protected int trace_status=-1;
        protected String trace_info="";
        


        //逻辑函数
        protected bool start(String port_name)
        {
            // fw_file must already be set by the public overloads, because the worker started here
            // reads both fw_file and m_port_name.
            m_port_name = port_name;
            return start();
        }

        /// <summary>
        /// Computes the CRC-32 of bytes with Force.Crc32, prints it to the console as lowercase
        /// hex, and returns a second computation of the same hash.
        /// </summary>
        static public byte[] Crc32Hash(byte[] bytes)
        {

            
            Crc32Algorithm crc32 = new Crc32Algorithm();
            String hash = String.Empty;

            foreach (byte b in crc32.ComputeHash(bytes))
            {
                Console.Write(b.ToString("x2"));
                hash += b.ToString("x2").ToLower();

            }
            Console.WriteLine();
            return crc32.ComputeHash(bytes);
        }

        /// <summary>
        /// Returns true once per change of trace_status and records the new value in
        /// last_trace_status. last_trace_status starts at 0 and trace_status at -1, so the first
        /// call returns true and a repeat call with no change returns false.
        /// </summary>
        protected bool have_trace_change()
        {
            if (this.trace_status != this.last_trace_status)
            {
                this.last_trace_status = this.trace_status;
                return true;
            }
            return false;
        }

        public bool start(string port_name, firmware_file fw_file1)
        {
           
            fw_file = fw_file1;
            return start(port_name);
        }


        public bool start(string port_name, String file_name)
        {
            fw_file = firmware_file.load_file(file_name);
            return start(port_name);
        }

        /// <summary>
        /// Copies the status and text into new event args under a lock on this, then raises
        /// UpDateEvent with a null sender. Without subscribers it does nothing. Always returns
        /// true.
        /// </summary>
        public bool UpdateDispatcher(int current_trace_status, string current_trace_info)
        {
            if (UpDateEvent != null)
            {
                pnp_dispatcher_event_args pnpEvent = new pnp_dispatcher_event_args();
                System.Threading.Monitor.Enter(this);
                pnpEvent.curr_status = current_trace_status;
                pnpEvent.trace_info = current_trace_info;
                System.Threading.Monitor.Exit(this);

                UpDateEvent(null, pnpEvent);
            }

            return true;
        }


        protected int last_trace_status;
    }
}
