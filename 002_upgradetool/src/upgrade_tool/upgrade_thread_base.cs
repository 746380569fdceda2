using System;

using System.IO.Ports;
using Helpers;
using upgrade_tool.boot_protocol;
using Crc32NET;

namespace upgrade_tool
{
    public class   pnp_dispatcher_event_agr:EventArgs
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


    public enum upgrade_result_t
    {
        result_ok = 0,
        result_error = 1,
        result_cancel
    };


    abstract partial class  UpgradeThreadBase
    {
        /// <summary>
        /// Returns the name of the .fw file in the current directory with the latest last-access
        /// time. The suffix match is case-sensitive. An empty string is returned when there is
        /// none.
        /// </summary>
        protected String GetLatestUpgradFilename()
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
        protected LogHelper util_mport_log_gg
        {
            get { return mport_log; }
            set { mport_log = value; }
        }

        public event EventHandler threadquitevent;
        public event EventHandler<pnp_dispatcher_event_agr> UpDateEvent;

        public virtual bool start() {return false;}
        public virtual bool stop() {return false;}


        /// <summary>
        /// Raised with a null sender. Listeners must read the result from ThreadQuitEventArgs. With
        /// no subscribers the result is dropped.
        /// </summary>
        public virtual bool thread_quit(upgrade_result_t event_result) 
        { 
            if(threadquitevent!=null)
            {
                ThreadQuitEventArgs tEventArg = new ThreadQuitEventArgs(event_result);
                threadquitevent(null, tEventArg);
            }  
            return true; 
        }

        protected SerialPort m_serial;
        public SerialPort util_m_serial
        {
            get { return m_serial; }
            set { m_serial = value; }
        }
        public enum device_mode_t
        {
            mode_no_connect = 0,
            mode_boot_stage_1,
            mode_boot_stage_shell,
            mode_boot_shell_run_image,
            mode_app,
            mode_unkonw

        };
 
        protected String m_port_name;

        protected int trace_status=-1;
        protected String trace_info="";
        


        //逻辑函数
        protected bool start(String port_name)
        {
            m_port_name = port_name;
            return start();
        }

       virtual protected byte[] md5_calc(byte[] data)
        {
            return  Crc32Hash(data);

        }
        /// <summary>
        /// Returns the CRC32 of the bytes. The hex string built here is only printed to the
        /// console, and the returned digest comes from a second ComputeHash call over the same
        /// bytes.
        /// </summary>
        static public byte[] Crc32Hash(byte[] bytes)
        {

            
            Crc32 crc32 = new Crc32();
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
        /// Byte-for-byte comparison. Arrays of different lengths never match.
        /// </summary>
        virtual protected  bool md5_test(byte[] file_md5, byte[] dev_md5)
        {
            if (file_md5.Length != dev_md5.Length)
            {
                return false;
            }

            for (int i = 0; i < (file_md5.Length); i++)
            {
                if (file_md5[i] != dev_md5[i])
                {
                    return false;
                }
            }
            return true;
        }
        protected firmware_file fw_file;
        /// <summary>
        /// Reports a change only once. The new status is remembered, so an unchanged status gives
        /// false on the next call.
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


        /// <summary>
        /// Loads the package from the named file before starting, so a file that cannot be read
        /// fails here, before the worker thread exists.
        /// </summary>
        public bool start(string port_name, String file_name)
        {
            fw_file = new firmware_file(file_name);
            return start(port_name);
        }

        /// <summary>
        /// Event fields are filled under a lock on this object. The handler is invoked outside the
        /// lock, with a null sender, on the calling thread.
        /// </summary>
        public bool UpdateDispatcher(int current_trace_status, string current_trace_info)
        {
            if (UpDateEvent != null)
            {
                pnp_dispatcher_event_agr pnpEvent = new pnp_dispatcher_event_agr();
                System.Threading.Monitor.Enter(this);
                pnpEvent.curr_status = current_trace_status;
                pnpEvent.trace_info = current_trace_info;
                System.Threading.Monitor.Exit(this);

                UpDateEvent(null, pnpEvent);
            }

            return true;
        }


        //测试线程主体
        protected abstract void upgrade_thread_main();

        protected abstract device_mode_t upgrade_thread_enter_boot(ref SerialPort serial_port);
        protected abstract device_mode_t boot_entry(PnPEntityInfo pnp_entry, SerialPort ser_port);
        protected abstract bool upgrade_test_projce_code();
        protected abstract bool upgrade_trans_file();

        protected abstract void action_thread_abort(object sender, EventArgs e);
        
        protected int last_trace_status;
    }
}
