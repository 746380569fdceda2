/*
 * Runs one background thread that owns a serial port, sends queued requests one at a time and
 * parses replies with CommProtocol. get_image_data and add_tx_data append to m_req_list under
 * locker. The worker moves the head of the queue into mCurrProc and sends it. It holds an image
 * request until an image frame arrives or its timeout passes, but releases user data as soon as it
 * is written. Received bytes move from the port into ser_rx_data, then into frameDatas, then byte
 * by byte into the protocol. Good frames are acknowledged, saved raw and decoded into bitmaps for
 * Commlog. All state is static, so every instance shares one port and one queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using System.IO;
using System.IO.Ports;
using System.Drawing;


namespace DebugTool
{
    class CommTask
    {
        /// <summary>
        /// Chooses how add_tx_data bytes are sent: unchanged, or wrapped in a CommProtocol frame.
        /// </summary>
        public enum UserDefDataType
        { 
            E_USER_DATA_PROTO_NO = 0,
            E_USER_DATA_PROTO_CROW,
        }
        /// <summary>
        /// One queued request. bSended becomes true only after the bytes reach an open port;
        /// nReqTime is when that happened. nTimeoutValue is in milliseconds.
        /// </summary>
        private class cmdItem
        {
            public CommProtocol.ProtolCmd eCmd;
            public CommProtocol.ProtolWaitCmd eWaitCmd;
            public UserDefDataType user_proto_type;
            public byte[] user_cmd;
            public bool bSended;
            public long nReqTime;
            public long nTimeoutValue;
        }

        /// <summary>
        /// One port shared by every instance. run changes its settings only after any worker has
        /// ended.
        /// </summary>
        private static SerialPort t_SerialPort = new SerialPort();
        /// <summary>
        /// frameDatas is used only on the worker thread. ser_rx_data is filled by both the port
        /// handler and the worker, and is touched only while holding locker.
        /// </summary>
        private static List<byte> frameDatas = new List<byte>(1024 * 1024 * 4);
        static private List<byte> ser_rx_data = new List<byte>(4194304);

        /// <summary>
        /// Guards m_req_list and ser_rx_data between callers, the DataReceived handler and the
        /// worker.
        /// </summary>
        private static Object locker = new Object();

        /// <summary>
        /// b_run is cleared by stop, by run when the settings change, or by the worker itself when
        /// the port cannot be opened. The loop checks it once per pass.
        /// </summary>
        static private bool b_run;
        static private bool b_quit_ok = false;

        private static Thread t_thread;

        private static List<cmdItem> m_req_list = new List<cmdItem>();

        /// <summary>
        /// Incremented by t_tmr_5s every 5 s, starting when the worker starts.
        /// </summary>
        private static int n_5s_flag = 0;//5S心跳时间
        private static System.Threading.Timer t_tmr_5s;
        private static long last_recv_tick_ms;//端口接收数据时间

        /// <summary>
        /// The request being sent or awaited. It is set and cleared on the worker thread, and while
        /// it is null the next queued item can be taken.
        /// </summary>
        static cmdItem mCurrProc = null;
        //线程正常退出事件
        public static event Delegate_ThreadQuit threadQuit;

        enum ProtolRxState
        {
            E_WAIT_STX = 1,
            E_WAIT_LEN,
            E_WAIT_DATA,
        }
        /// <summary>
        /// Millisecond tick from UTC time, used for request timeouts.
        /// </summary>
        private static long GetTimeTick_MS()
        {   
            return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Creates save_datas and dir_path if they are missing, then writes the first len bytes to
        /// dir_path/file_name.raw. Any exception is logged and swallowed, so a failed save does not
        /// stop frame handling.
        /// </summary>
        private static void save_raw(string dir_path, string file_name, byte[] by_data, int len)
        {
            try
            {
                if (Directory.Exists("save_datas") == false)
                {
                    Directory.CreateDirectory("save_datas");
                }

                if (Directory.Exists(dir_path) == false)
                {
                    Directory.CreateDirectory(dir_path);
                }

                // The using block closes the file even if the write throws.
                using (FileStream fs = new FileStream(dir_path + Path.DirectorySeparatorChar + file_name + ".raw", FileMode.OpenOrCreate))
                {
                    BinaryWriter bw = new BinaryWriter(fs);
                    bw.Write(by_data, 0, len);

                    bw.Close();
                }
            }
            catch
            {
                Commlog.LogReqStr_Do("Failed to save RAW");
            }

        }


        /// <summary>
        /// Handles one checked payload. A first byte of 3 with at least 6 bytes marks an image:
        /// type at byte 1, then width and height as little-endian 16-bit values at bytes 2–5, then
        /// the pixels. For example, 03 00 80 02 E0 01 is a 640 x 480 type-0 image that needs 307200
        /// pixel bytes. Any other payload is logged as raw received bytes.
        /// </summary>
        private static void CommTaskFrameDisp(byte[] byCmd, int cmdLen)
        {
            // 显示接收数据

            if (byCmd[0] == 3
                && cmdLen >= 6)
            {
                string path;
                string destFileName;
                byte[] frameBody;
                int img_type;
                int img_width, img_height;
                DateTime capTime = DateTime.Now;

                img_type = byCmd[1];
                img_width = (byCmd[2] | byCmd[3] << 8);
                img_height = (byCmd[4] | byCmd[5] << 8);
                string strLog = string.Format("Type of data:[image: width:{0}  height:{1}  type:{2} size in bytes:{3}]"
                                                        , img_width, img_height, img_type, cmdLen - 6);

                Console.WriteLine(strLog);
                Commlog.LogReqStr_Do(strLog);
                Commlog.LogString_Do(strLog);

                frameBody = new byte[cmdLen - 6];

                Buffer.BlockCopy(byCmd, 6, frameBody, 0, cmdLen - 6);


                destFileName = capTime.ToString("yyyy-MM-dd_HH-mm-ss_ffff");
                path = "save_datas" + Path.DirectorySeparatorChar + capTime.ToString("yyyy-MM-dd_HH");

                // The pixel bytes are saved before decoding, so unknown types and size mismatches
                // still leave a file. It goes in an hourly folder and is named by capture time to
                // a ten-thousandth of a second.
                save_raw(path, destFileName, frameBody, frameBody.Length);



                if (img_type == 0) // Y
                {
                    // The long cast keeps width times height from overflowing int, since each can
                    // be as large as 65535.
                    if (img_width > 0 && img_height > 0
                        && frameBody.Length >= (long)img_width * img_height)
                    {
                        Bitmap bm_disp = bitmapHelper.parser_img_onlyY_to_bitmap(frameBody, img_width, img_height);


                        Commlog.NewImgGet_Do(capTime, path, destFileName, bm_disp);
                    }
                    else
                    {
                        Commlog.LogReqStr_Do("Image size does not match data length");
                    }


                }
                else if (img_type == 1)
                {
                    // Two bytes per pixel. An odd width adds 2 because the YCbYCr decoder reads Cr
                    // three bytes past an even pixel's luma, so the last pixel of the last row
                    // reaches index 2·w·h + 1. For example, width 3 and height 1 need 8 bytes, not
                    // 6.
                    long need_len = (long)img_width * img_height * 2;
                    if ((img_width & 1) != 0)
                    {
                        need_len += 2;
                    }
                    if (img_width > 0 && img_height > 0
                        && frameBody.Length >= need_len)
                    {
                        Bitmap bm_disp = bitmapHelper.parser_img_YCbYCr_to_bitmap(frameBody, img_width, img_height);
                        Commlog.NewImgGet_Do(capTime, path, destFileName, bm_disp);
                    }
                    else
                    {
                        Commlog.LogReqStr_Do("Image size does not match data length");
                    }
                }


                // An image frame completes a pending image request, so CommTaskSendProtol can take
                // the next queued item on its next pass. A non-image frame leaves the request
                // waiting until its timeout.
                if (mCurrProc != null && (mCurrProc.eWaitCmd == CommProtocol.ProtolWaitCmd.E_PROTOLRXCMD_GET_IMG))
                {
                    Commlog.LogReqStr_Do(string.Format("****Wait for reply OK，OK[0]", mCurrProc.eWaitCmd));
                    mCurrProc = null;
                }
            }
            else
            {
                byte[] recv_head = Encoding.ASCII.GetBytes("\r\n[frame recv:");
                Commlog.LogRxData_Do(recv_head, recv_head.Length);
                Commlog.LogRxData_Do(byCmd, cmdLen);
                byte[] recv_tail = Encoding.ASCII.GetBytes("]\r\n");
                Commlog.LogRxData_Do(recv_tail, recv_tail.Length);
            }
        }
        /// <summary>
        /// Writes one byte straight to the port; only the first byte of the buffer is sent. The one
        /// caller passes true after a frame passes Unpack_frame.
        /// </summary>
        private static bool CommTaskDoQuick_Ack(bool bok)
        {
            //0x05 ack ok
            //0x15 ack error
            byte[] data = new byte[5];
            {
                if (bok)
                {
                    data[0] = 0x05;
                }
                else
                {
                    data[0] = 0x15;
                }
                t_SerialPort.Write(data, 0, 1);
                Commlog.LogReqStr_Do("****Reply ACK");
                
                return true;
            }
        }
        /// <summary>
        /// Timer callback; it runs on a thread-pool thread, not on the worker.
        /// </summary>
        private static void CommTaskUpdate_5s_flag(object data)
        {
            n_5s_flag++;
        }
        /// <summary>
        /// Returns false without writing when the port is closed. The request then stays unsent, so
        /// the next pass tries again.
        /// </summary>
        private static bool CommTaskSendData(ref SerialPort serport, byte[] data, int nlen)
        {
            if (serport.IsOpen)
            {
                serport.Write(data, 0, nlen);

                return true;
            }
            else
            {
                Commlog.LogReqStr_Do("Serial port is not open");
                return false;
            }
        }
        /// <summary>
        /// Packs and writes the current request; cmd is passed as mCurrProc, and the body updates
        /// mCurrProc directly. A get-image request stays current after sending, to await its reply.
        /// A user-data request is cleared as soon as it is written, so it never times out. A failed
        /// write keeps the item with bSended false.
        /// </summary>
        private static void CommTaskSendCmd(ref cmdItem cmd, ref SerialPort serport, ref CommProtocol proto)
        {
            byte[] bufSend = null;
            string str = string.Empty;
            switch (cmd.eCmd)
            {
                case CommProtocol.ProtolCmd.E_PROTOLCMD_GET_IMG:
                    {                     
                        bufSend = proto.pack_frame(cmd.eCmd, null, 0);
                        if (bufSend == null)
                        {
                            str = "****Packaging error\r\n";
                            // A command that cannot be packed is dropped, not retried.
                            Commlog.LogReqStr_Do(str);
                            mCurrProc = null;
                            break;
                        }
                        // Marks that the next image frame completes this request; see
                        // CommTaskFrameDisp.
                        mCurrProc.eWaitCmd = CommProtocol.ProtolWaitCmd.E_PROTOLRXCMD_GET_IMG;

                        str = string.Format("****Send [get image], bytes{0}", bufSend.Length);
                        Commlog.LogReqStr_Do(str);
                        Commlog.LogReqStr_Do(BitConverter.ToString(bufSend));
                        if (CommTaskSendData(ref t_SerialPort, bufSend, bufSend.Length))
                        {
                            // Timeout counting starts only after a successful write.
                            mCurrProc.nReqTime = GetTimeTick_MS();
                            mCurrProc.bSended = true;

                            str = string.Format("****Wait for receive, timeout:{0}", mCurrProc.nTimeoutValue);
                            Commlog.LogReqStr_Do(str);
                        }
       
                    }

                    break;
                case CommProtocol.ProtolCmd.E_PROTOLCMD_USER_DEFINE:
                    {
                        mCurrProc.eWaitCmd = CommProtocol.ProtolWaitCmd.E_PROTOLRXCMD_GET_NULL;
                        int send_len;

                        // A request with no bytes is dropped without sending.
                        if (mCurrProc.user_cmd == null)
                        {
                            str = string.Format("****Send [custom data], bytes{0}", null);
                            mCurrProc = null;
                            break;
                        }
                     
                        send_len = mCurrProc.user_cmd.Length;
                        bufSend = mCurrProc.user_cmd;

                        // With CROWN framing the length sent becomes the framed length; otherwise
                        // the stored bytes go out unchanged.
                        if (cmd.user_proto_type == UserDefDataType.E_USER_DATA_PROTO_CROW)
                        {
                            bufSend = proto.pack_frame(cmd.eCmd, bufSend, send_len);
                            if (bufSend == null)
                            {
                                str = "****Packaging error\r\n";
                                Commlog.LogReqStr_Do(str);
                                mCurrProc = null;
                                break;
                            }

                            str = string.Format("****Send [custom CROWN data], bytes{0}", 5 + send_len);
                            send_len = bufSend.Length;
                        }
                        else
                        {
                            str = string.Format("****Send [custom NoProto data], bytes{0}", 5 + send_len);
                        }
                        
                        Commlog.LogReqStr_Do(str);
                        Commlog.LogReqStr_Do(BitConverter.ToString(bufSend));
                        if (CommTaskSendData(ref t_SerialPort, bufSend, send_len))
                        {
                            mCurrProc.nReqTime = GetTimeTick_MS();
                            mCurrProc.bSended = true;

                            mCurrProc.eWaitCmd = CommProtocol.ProtolWaitCmd.E_PROTOLRXCMD_GET_NULL;
                            str = "****Send [custom data], done";
                            Commlog.LogReqStr_Do(str);

                            // No reply is awaited for user data, so the next request can go out on
                            // the next pass.
                            mCurrProc = null;
                        }


                    }
                    break;
                default:
                    break;
            }


        }

        /// <summary>
        /// Runs once per worker pass. When nothing is current, it takes the oldest queued request
        /// and copies its fields into a fresh item with bSended false. It then sends that item, or,
        /// if it was already sent, drops it once more than nTimeoutValue ms have passed since the
        /// write. For example, get_image_data(5) gives 5000 ms, so with no image by 5001 ms after
        /// the write the request is logged as timed out.
        /// </summary>
        private static void CommTaskSendProtol(ref SerialPort serport, ref CommProtocol protol)
        {
            if (mCurrProc == null)
            {
                cmdItem temp = new cmdItem();

                // The lock covers the whole if statement below, so reading the head and removing
                // it happen as one step.
                lock (locker)
                if (m_req_list.Count > 0)
                {
                    Commlog.LogReqStr_Do(string.Format("****Number of instructions:{0}", m_req_list.Count));
                    temp.eCmd = m_req_list[0].eCmd;
                    temp.user_cmd = m_req_list[0].user_cmd;
                    temp.nTimeoutValue = m_req_list[0].nTimeoutValue;
                    temp.user_proto_type = m_req_list[0].user_proto_type;
                    Commlog.LogReqStr_Do(string.Format("****Processing:{0}, timed out:{1}", temp.eCmd, temp.nTimeoutValue));
                    m_req_list.RemoveAt(0);
                    temp.bSended = false;
                    mCurrProc = temp;
                }

            }

            if (mCurrProc == null)
            {
                return;
            }

            // A request whose write failed comes back here and is sent again.
            if (mCurrProc.bSended == false)
            {//如果命令未被发送过，发送
                CommTaskSendCmd(ref mCurrProc, ref serport, ref protol);
            }
            else
            {//等待接收响应消息

                if ((GetTimeTick_MS() - mCurrProc.nReqTime) > mCurrProc.nTimeoutValue)
                {
                    Commlog.LogReqStr_Do(string.Format("****Command timeout, command code[{0}]", mCurrProc.eCmd));
                    mCurrProc = null;
                }
            }
        }
        //接收事件
        private static void CommTask_SerialDataHandler(object sender, SerialDataReceivedEventArgs e)
        {
            // DataReceived handler. It runs on a runtime thread and drains the port into
            // ser_rx_data while holding locker, the same lock the worker uses.
            lock (locker)
            {
                CommTaskRecvData(ref t_SerialPort, ref ser_rx_data);
            }
        }
        //检测串口是否初始化成功
        private static bool CommTaskIoCheck(ref SerialPort serport)
        {
            // Opens the port when it is closed, including after CommTaskRecvData closed it on a
            // read error. Returns false only when opening throws, which ends the worker loop.
            if (!t_SerialPort.IsOpen)
            {//打开串口     
                Commlog.LogReqStr_Do("Open serial port");
                Commlog.LogReqStr_Do(string.Format("Serial port：{0},{1},{2},{3},{4}", t_SerialPort.PortName,
                                                                                   t_SerialPort.BaudRate,
                                                                                   t_SerialPort.StopBits,
                                                                                   t_SerialPort.DataBits,
                                                                                   t_SerialPort.Parity));
                try
                {
                    t_SerialPort.ReadTimeout = 10;
                    t_SerialPort.ReadBufferSize = 2 * 1024 * 1024;//增大
                    // The default threshold of 1 raises DataReceived for every arriving byte
                    // where the runtime raises it (Mono never does; CommTask_main's loop drains
                    // the port too). The 2 MiB buffer is meant to cover large image frames
                    // between reads.
                    //注册接收事件
                    t_SerialPort.DataReceived -= new SerialDataReceivedEventHandler(CommTask_SerialDataHandler);
                    // Removing the handler first keeps a single registration across repeated
                    // opens.
                    t_SerialPort.DataReceived += new SerialDataReceivedEventHandler(CommTask_SerialDataHandler);
                                       
                    t_SerialPort.Open();
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Commlog.LogReqStr_Do("Failed to open serial port: :" + ex.Message);
                    return false;                                 
                }
            }
            return true;
        }
        //接收数据
        private static int CommTaskRecvData(ref SerialPort t_serport, ref List<byte> datalist)
        {
            // Reads until BytesToRead is zero and appends what each Read returns; both callers
            // hold locker. A read exception is logged and the port is closed, to be reopened on
            // the next pass. Returns the count of the last read, or 0 when nothing was waiting.
            int count = 0;
            int ret = 0;
            try
            {
                while (t_serport.BytesToRead > 0)
                {
                    count = t_serport.BytesToRead;
                    byte[] readBuffer = new byte[count];
                    //缓冲区长度                  （倒数第二个是偏移量）
                    ret = t_SerialPort.Read(readBuffer, 0, count);

                    datalist.AddRange(readBuffer.Take(ret));
                }

            }
            catch (Exception ex)
            {
                Commlog.LogReqStr_Do(ex.Message);
                t_SerialPort.Close();
            }

            return ret;
        }
        //判断是否接收超过指定时间
        private static void CommTaskRecv_CheckFrameTimeOut(ref CommProtocol proto)
        {
            // Polls the protocol with a 3000 ms limit. A frame that stalls that long is logged,
            // and its bytes are shown when there are fewer than 4096.
            byte[] by_tmrout = proto.rx_machine_timeout(3000);
            if (by_tmrout != null)
            {
                string strLog = "Receive timeout, length=" + by_tmrout.Length;
                Commlog.LogRxState_Do(strLog);
                Commlog.LogReqStr_Do(strLog);
                if (by_tmrout.Length < 4096)
                {
                    Commlog.LogRxData_Do(by_tmrout, by_tmrout.Length);
                }
            }
        }
        //协议数据处理
        private static void CommTaskRecvProc(ref List<byte> newdata,
                                             ref CommProtocol proto)
        {
            // Feeds at most 100 KiB of frameDatas to the protocol per call and leaves the rest for
            // later passes, so sending and timeouts keep running during large transfers. For
            // example, 250 KiB waiting is handled in passes of 100, 100 and 50 KiB. Bytes outside
            // frames collect in data_list_discard and are logged when a frame starts, after a good
            // frame, and at the end of the call.
            CommProtocol.RxMachineResult result = CommProtocol.RxMachineResult.ErrorData;
            // data_list_discard holds bytes seen outside any frame; data_list holds the bytes
            // taken in this call.
            List<byte> data_list_discard = new List<byte>(1024 * 1024 * 2);//临时存储数据，
            List<byte> data_list = new List<byte>(1024 * 1024 * 2);//待处理的数据

            byte rx_byte;
            byte[] ret_tmp;
            int data_idx = 0;

            if (newdata.Count > (100 * 1024))
            {
                byte[] copy_data = new byte[100 * 1024];
                Buffer.BlockCopy(newdata.ToArray(), 0, copy_data, 0, 100 * 1024);
                data_list.AddRange(copy_data);
                newdata.RemoveRange(0, 100 * 1024);
            }
            else
            {
                data_list.AddRange(newdata.ToArray());
                newdata.Clear();
            }
                data_idx = 0;
                // Bytes fed while a frame is in progress stay in data_list. ErrorData, Frame_Error
                // and Frame_ok remove everything fed so far. Whatever remains when the loop ends
                // is already held in proto's frame buffer, so dropping data_list loses nothing.
                while (data_list.Count > 0 && data_idx < data_list.Count)
                {
                    rx_byte = data_list.ElementAt(data_idx);
                    data_idx++;

                    ret_tmp = proto.rx_machine(rx_byte, ref result);
                    switch (result)
                    {
                        case CommProtocol.RxMachineResult.STX:
                            {
                                Commlog.LogReqStr_Do("[STX]Start of frame received");
                                if (data_list_discard.Count > 0)
                                {
                                    if (data_list_discard.Count < 40960)
                                    {//小于40KB时显示
                                        byte[] val = data_list_discard.ToArray();
                                        Commlog.LogRxData_Do(val, val.Length);
                                    }
                                    else
                                    {
                                        Commlog.LogReqStr_Do("[STX]Discard data, length="
                                                             + data_list_discard.Count);
                                    }
                                    data_list_discard.Clear();
                                }
                            }
                            break;
                        case CommProtocol.RxMachineResult.ErrorData:
                        case CommProtocol.RxMachineResult.Frame_Error:
                            {
                                // The first returned byte is either a stray byte or the 0x02 of a
                                // frame whose length was refused, and it goes to the discard log.
                                // The other bytes go back to the front of data_list, so a 0x02
                                // among them can start the next frame.
                                data_list.RemoveRange(0, data_idx);
                                data_idx = 0;
                                if (ret_tmp != null)
                                {
                                    data_list_discard.Add(ret_tmp[0]);
                                    if (ret_tmp.Length > 1)
                                    {     //数据插入到尾部，保持数据 寻找帧头
                                        byte[] data_temp = new byte[ret_tmp.Length - 1];
                                        Buffer.BlockCopy(ret_tmp, 1, data_temp, 0, ret_tmp.Length - 1);
                                        data_list.InsertRange(0, data_temp);

                                    }
                                }
                            }
                            break;
                        case CommProtocol.RxMachineResult.Frame_ok:
                            {
                                data_list.RemoveRange(0, data_idx);
                                data_idx = 0;
                                if (ret_tmp != null)
                                {
                                    // A frame that fails Unpack_frame is dropped unlogged if it is
                                    // 40 KiB or more; a smaller one joins the discard log.
                                    byte[] csDatas = proto.Unpack_frame(ret_tmp, ret_tmp.Length);
                                    if (csDatas == null)
                                    {//check error
                                        if (ret_tmp.Length >= (40 * 1024))
                                        {//不小于40KB无效，不保存
                                            Commlog.LogReqStr_Do("Frame check error, discard current data");
                                        }
                                        else
                                        {
                                            Commlog.LogReqStr_Do("Frame check error............");
                                            data_list_discard.AddRange(ret_tmp);
                                        }
                                    }
                                    else
                                    {//OK
                                        if (data_list_discard.Count > 0)
                                        {
                                            if (data_list_discard.Count < 40960)
                                            {//小于40KB时显示
                                                byte[] val = data_list_discard.ToArray();
                                                Commlog.LogRxData_Do(val, val.Length);
                                            }
                                            else
                                            {
                                                Commlog.LogReqStr_Do("Discard data, length=" + data_list_discard.Count);
                                            }
                                            data_list_discard.Clear();
                                        }
                                        Commlog.LogReqStr_Do("Frame check OK");
                                        // The ACK goes out before the payload is decoded and
                                        // saved.
                                        CommTaskDoQuick_Ack(true);
                                        CommTaskFrameDisp(csDatas, csDatas.Length);
                                    }
                                }
                            }
                            break;
                        default:
                            break;


                    }
                }
                
            


            // Discarded bytes still held when the call ends are logged now, so each pass reports
            // its own.
            if (data_list_discard.Count > 0)
            {
                byte[] val = data_list_discard.ToArray();
                Commlog.LogRxData_Do(val, val.Length);
                data_list_discard.Clear();
            }
        }

        private static int CommTaskTimeOutProc(ref List<byte> datalist)
        {
            return 0;
        }
        /// <summary>
        /// Worker body. It resets the buffers, restarts the 5 s timer and empties the queue. It
        /// then loops while b_run: make sure the port is open, move received bytes into frameDatas,
        /// send or time out the current request, parse, and check for stalled frames. It sleeps 10
        /// ms when nothing is waiting and 1 ms otherwise. On exit it closes the port, raises
        /// threadQuit, clears the queue and the current request, and sets t_thread to null so run
        /// can start a new worker.
        /// </summary>
        private static void CommTask_main()
        {
            CommProtocol proto = new CommProtocol();//协议解析类

            last_recv_tick_ms = GetTimeTick_MS();
            frameDatas.Clear();
            ser_rx_data.Clear();

            if (t_tmr_5s != null)
            {
                t_tmr_5s.Dispose();
            }

            t_tmr_5s = new System.Threading.Timer(new System.Threading.TimerCallback(CommTaskUpdate_5s_flag),
                                                "5s TICK",
                                                0,
                                                5000);
            lock (locker)
            {
                m_req_list.Clear();
            }

            Thread.Sleep(100);
            while (b_run)
            {
                if (!CommTaskIoCheck(ref t_SerialPort))
                {
                    b_run = false;
                    break;
                }
                
                // An exception in one pass is printed and the loop carries on.
                try
                {
                    lock (locker)
                    {
                        // Drained here as well as in DataReceived, which some runtimes never raise.
                        CommTaskRecvData(ref t_SerialPort, ref ser_rx_data);
                        if (ser_rx_data.Count > 0)
                        {
                            // Copying out and clearing ser_rx_data under the lock lets the handler
                            // refill it while frameDatas is parsed without the lock.
                            frameDatas.AddRange(ser_rx_data.ToArray());
                            ser_rx_data.Clear();
                            last_recv_tick_ms = GetTimeTick_MS();
                        }

                    }

                    CommTaskSendProtol(ref t_SerialPort, ref proto);
                    //处理协议数据                   
                    CommTaskRecvProc(ref frameDatas, ref proto);
                    CommTaskRecv_CheckFrameTimeOut(ref proto);

                    if (frameDatas.Count == 0)
                    {
                        Thread.Sleep(10);
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }


            }
            //关闭端口
            if (t_SerialPort.IsOpen)
            {
                t_SerialPort.Close();
            }
            //通知程序更新状态
            threadQuit(0);
            if (t_tmr_5s != null)
            {
                t_tmr_5s.Dispose();
                t_tmr_5s = null;
            }

            lock (locker)
            {
                m_req_list.Clear();
            }
            mCurrProc = null;
            

            t_thread = null;
        }

        /// <summary>
        /// Instance method acting on the static state. Changed settings are applied only after any
        /// worker has ended and the port is closed, since PortName cannot be set on an open
        /// SerialPort. A worker is then started if none exists. With unchanged settings and a live
        /// worker, the call does nothing.
        /// </summary>
        public void run(string portname,
                        int BaudRate,
                        Parity parity,
                        int dataBit,
                        StopBits stopBit)
        {


            if ((portname != t_SerialPort.PortName)
                || (BaudRate != t_SerialPort.BaudRate)
                || (parity != t_SerialPort.Parity)
                || (dataBit != t_SerialPort.DataBits)
                || (stopBit != t_SerialPort.StopBits))
            {//串口参数有变化，重新打开
                Thread old_thread = t_thread;
                if (old_thread != null)
                {
                    // The old thread is stopped and waited for; it closes the port and clears
                    // t_thread as it ends.
                    b_run = false;
                    old_thread.Join();
                }
                if (t_SerialPort.IsOpen)
                    t_SerialPort.Close();
                //修改串口参数
                t_SerialPort.PortName = portname;
                t_SerialPort.BaudRate = BaudRate;
                t_SerialPort.Parity = parity;
                t_SerialPort.DataBits = dataBit;
                t_SerialPort.StopBits = stopBit;
            }

            if (t_thread == null)
            {
                b_run = true;
                t_thread = new Thread(new System.Threading.ThreadStart(CommTask_main));
                t_thread.Start();
            }
        }

        /// <summary>
        /// Only asks the worker to stop after its current pass. It does not wait, and t_thread
        /// stays set until the thread finishes.
        /// </summary>
        public void stop()
        {
            b_run = false;
        }
        /// <summary>
        /// Counts the request in progress plus those still queued.
        /// </summary>
        public static int get_req_count() { 
            int ret; 
            ret = 0;
            if (mCurrProc != null)
            {
                ret = 1;
            }
            return ret + m_req_list.Count;

        }
        /// <summary>
        /// The timeout is given in seconds and stored in ms; a negative value means 5 s. The queue
        /// is locked against the worker thread.
        /// </summary>
        public static void get_image_data(int tmrout)
        {
            cmdItem item;
            item = new cmdItem();
            item.eCmd = CommProtocol.ProtolCmd.E_PROTOLCMD_GET_IMG;
            if (tmrout < 0) 
            {
                tmrout = 5;
            }
            item.nTimeoutValue = tmrout * 1000;
            lock (locker)
            {
                m_req_list.Add(item);
            }

            Commlog.LogReqStr_Do(String.Format("Add fetch command，time out[{0}]，Number to be processed[{1}]", tmrout, m_req_list.Count));
        }
        /// <summary>
        /// Queues bytes to send, as is or framed, with the same timeout rule as get_image_data; the
        /// worker releases them as soon as they are written. The array is stored, not copied, so
        /// changes made to it before sending are what goes out.
        /// </summary>
        public static void add_tx_data(byte[] bydata, int tmrout,UserDefDataType eProtoType)
        {
            
            cmdItem item;
            item = new cmdItem();
            string str;
            item.eCmd = CommProtocol.ProtolCmd.E_PROTOLCMD_USER_DEFINE;
            item.user_proto_type = eProtoType;
            item.user_cmd = bydata;
            if (tmrout < 0)
            {
                tmrout = 5;
            }
            item.nTimeoutValue = tmrout * 1000;
            lock (locker)
            {
                m_req_list.Add(item);
            }
            if (eProtoType == UserDefDataType.E_USER_DATA_PROTO_NO)
            {
                str = string.Format("Add custom-no protocol directive, timeout[{0}]，Number to be processed[{1}]", tmrout, m_req_list.Count);
            }
            else
            {
                str = string.Format("Add custom-CROWN protocol command, timeout [{0}], number to be processed[{1}]", tmrout, m_req_list.Count);
            }
            Commlog.LogReqStr_Do(str);
        }
    }
}
