/*
 * Encodes and decodes the serial frame used by CommTask: 0x02, then a little-endian length (2
 * bytes, or 0xFF 0xFF followed by 4 bytes), then the payload, a 16-bit byte-sum checksum (low byte
 * first) and 0x03. The caller feeds received bytes one at a time to rx_machine. It gathers a
 * candidate frame in frameDatas and returns it when the frame is complete or its length is
 * refused. Unpack_frame then checks the end byte, length and checksum and returns the payload.
 * rx_machine_timeout must be polled so that a stalled frame is released and the machine goes back
 * to waiting for 0x02. pack_frame builds outgoing requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace DebugTool
{
    class CommProtocol
    {
        public enum ProtolWaitCmd
        {//等待命令，由请求类型决定
            E_PROTOLRXCMD_GET_IMG = 0,
            E_PROTOLRXCMD_GET_NULL,
             
        }     
        public enum ProtolCmd
        {
            E_PROTOLCMD_GET_IMG = 0,
            E_PROTOLCMD_USER_DEFINE,
        }

        public enum ProtolCmdRsp
        {
            E_CMD_RSP_GET_IMG = 0,
        }
        /// <summary>
        /// States of rx_machine: waiting for the 0x02 start byte, collecting header bytes until the
        /// length is known, then collecting the rest of the frame.
        /// </summary>
        private enum ProtolRxState
        { 
            E_WAIT_STX = 1,
            E_WAIT_LEN,
            E_WAIT_DATA,
        }
        /// <summary>
        /// Reported after each byte: STX when a frame starts, ValidData inside one, ErrorData for a
        /// byte outside any frame, Frame_ok with the whole frame, and Frame_Error when the length
        /// field is out of range.
        /// </summary>
        public enum RxMachineResult
        {
            STX = 1,
            ErrorData,
            ValidData,
            Frame_ok,
            Frame_Error,
        };

        /// <summary>
        /// Bytes of the frame in progress, starting with the 0x02. They are kept between rx_machine
        /// calls, so one frame may span several input chunks.
        /// </summary>
        List<byte> frameDatas = new List<byte>();
        ProtolRxState rx_state = ProtolRxState.E_WAIT_STX;

        /// <summary>
        /// Total frame length from start byte to end byte, set once the length field is complete.
        /// </summary>
        int need_framelen = 0;
        /// <summary>
        /// tick_frame_lastbyte is the time of the last byte accepted inside a frame and drives
        /// rx_machine_timeout. tick_frame_len_update limits the progress log to about once per
        /// second.
        /// </summary>
        long tick_frame_lastbyte;
        long tick_frame_len_update;

        /// <summary>
        /// Sums the first count bytes and keeps the low 16 bits. For example, 0xFF and 0x03 give
        /// 0x0102, which is sent as 0x02 then 0x01.
        /// </summary>
        public static int calculate_checksum(byte[] buffer, int count)
        {
            int sum = 0;
            int pnt = 0;
            while (count-- > 0)
                sum += buffer[pnt++];
            return (sum & 0xFFFF);
        }
  
        /// <summary>
        /// Millisecond tick from UTC time, used only for differences between two readings.
        /// </summary>
        private long get_tick_ms()
        {
            return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /****************************************************
        * 功能： 初始化
        * *************************************************/
        public void rx_machine_init()
        {
            // Drops any partial frame, so the next byte is tested for 0x02 again. need_framelen
            // and the tick fields are left as they are; each is rewritten before it is next read.
            frameDatas.Clear();
            rx_state = ProtolRxState.E_WAIT_STX;
        }

        /// <summary>
        /// Returns a copy of the bytes gathered so far while a frame is in progress, or null when
        /// the machine is idle.
        /// </summary>
        public byte[] rx_machine_get_data()
        {
            if (rx_state != ProtolRxState.E_WAIT_STX)
            {
                return frameDatas.ToArray();
            }
            return null;
        }

        /*****************************************************
         * 功能：接收状态机 
         * 调用方法： 
         * while(1)
         * {
         *      ret = rx_machine(rx_data,out rx_result);
         *      if(rx_result == protol::RxMachineResult::Frame_ok)         
         *      if(rx_reuslt == protol::RxMachineResult::Frame_Error)
         *      if(rx_result == protol::RxMachineResult::Frame_ok)
         * ***************************************************/
        public byte[] rx_machine(byte rx_data,ref RxMachineResult rx_result)
        {
            // frame_len stays -1 until the whole length field has arrived.
            int frame_len = -1;
           
            byte[] frame_buf = null;
            // Only the wait-for-start state leaves this result in place, for a byte that is not
            // 0x02, and it returns that byte so the caller can log it as discarded.
            rx_result = RxMachineResult.ErrorData;

            switch (rx_state)
            {
                case ProtolRxState.E_WAIT_STX://等待帧头0x02
                    {
                        if (rx_data == 2)
                        {
                            // A new 0x02 always starts a fresh list with the start byte at index
                            // 0, so the indexes below match the frame layout.
                            frameDatas.Clear();
                            frameDatas.Add(rx_data);

                            Console.WriteLine("Frame Head");

                            Commlog.LogRxState_Do("*Recv Stx");

                            rx_state = ProtolRxState.E_WAIT_LEN;
                            rx_result = RxMachineResult.STX;
                            tick_frame_lastbyte = get_tick_ms();
                        }
                        else
                        {
                            frame_buf = new byte[1];
                            frame_buf[0] = rx_data;
                        }
                    }
                    break;
                case ProtolRxState.E_WAIT_LEN:
                    {//计算接收到完整数据
                        frameDatas.Add(rx_data);
                        rx_result = RxMachineResult.ValidData;
                        frame_len = -1;

                        tick_frame_lastbyte = get_tick_ms();

                        // A count above 3 means the start byte and the three bytes after it are
                        // stored. For a short header the length is read here, when the first
                        // payload byte is already in. For example, 02 04 00 gives 4 + 6 = 10 bytes
                        // in all: start, 2 length, 4 payload, 2 checksum, end.
                        if (frameDatas.Count > 3)
                        {//包含命令码和长度
                            // The long form's 4 length bytes end at index 6, so its length is read
                            // once 8 bytes are stored. Until then frame_len stays -1 and the
                            // machine stays in this state.
                            if (frameDatas[1] == 0xff
                                && frameDatas[2] == 0xff)
                            {
                                if (frameDatas.Count > 7)
                                {//4字节长度
                                    frame_len = (frameDatas[3]
                                                | (frameDatas[4] << 8)
                                                | (frameDatas[5] << 16)
                                                 | (frameDatas[6] << 24));

                                    // Adds the 7 header bytes and the 3 trailing bytes.
                                    frame_len += 10;//除去长度以及校验值

                                    // A length whose byte 6 has its top bit set becomes a negative
                                    // int and is refused here, as is anything of 5 MiB or more.
                                    // The gathered bytes are returned so the caller can rescan
                                    // them for another 0x02.
                                    if (frame_len < 0 || frame_len >= (1024 * 1024 * 5))
                                    {//长度大于5M
                                        Console.WriteLine($"frame length error, length:{frame_len} > 1024K");

                                        rx_result = RxMachineResult.Frame_Error;
                                        frame_buf = frameDatas.ToArray();
                                        rx_state = ProtolRxState.E_WAIT_STX;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                frame_len = frameDatas[1] | (frameDatas[2] << 8);
                                // Adds the 3 header bytes, the checksum and the end byte.
                                frame_len += 6;//除去长度以及校验值
                                // Any 2-byte length of 40954 or more is refused, so the short form
                                // only carries frames under 40960 bytes.
                                if (frame_len < 0 || frame_len >= 40960)
                                {//长度大于40KB
                                    Console.WriteLine($"frame length error, length:{frame_len} > 4096");

                                    rx_result = RxMachineResult.Frame_Error;
                                    frame_buf = frameDatas.ToArray();
                                    rx_state = ProtolRxState.E_WAIT_STX;
                                    break;
                                }
                            }

                            // The smallest frame is 6 bytes (short form) or 10 (long form). Both
                            // exceed the bytes stored when the length becomes known, so completion
                            // is always detected in the data state after at least one more byte.
                            if (frame_len != -1)
                            {
                                need_framelen = frame_len;
                                string strLog = string.Format("[BODY]Wait for frame reception to complete, length:0/{0}",
                                                                               frame_len);
                                Commlog.LogRxState_Do(strLog);
                                Console.WriteLine(strLog);
                                Commlog.LogReqStr_Do(strLog);

                                rx_result = RxMachineResult.ValidData;
                                rx_state = ProtolRxState.E_WAIT_DATA;
                                tick_frame_len_update = get_tick_ms();
                            }
                        }
                    }
                    break;
                case ProtolRxState.E_WAIT_DATA:
                    {
                        rx_result = RxMachineResult.ValidData;
                        frameDatas.Add(rx_data);
                        tick_frame_lastbyte = get_tick_ms();
                        // During long frames, progress is logged at most once per second.
                        if ((get_tick_ms() - tick_frame_len_update) > 1000)
                        {
                            tick_frame_len_update = get_tick_ms();
                            Commlog.LogRxState_Do(string.Format("[BODY]Frame reception complete, length:{0}/{1}",
                                                              frameDatas.Count, need_framelen));
                        }
                        // A frame ends exactly when the stored count reaches need_framelen. The
                        // end byte and checksum are not examined here; that is left to
                        // Unpack_frame.
                        if ((need_framelen > 0) && (frameDatas.Count >= need_framelen))
                        {
                            string strLog = string.Format("[ETX]Frame reception complete, length:{0}/{1}",
                                                          frameDatas.Count, need_framelen);
                            Commlog.LogRxState_Do(strLog);
                            Console.WriteLine(strLog);
                            Commlog.LogReqStr_Do(strLog);

                            // The returned array is a copy; frameDatas keeps the bytes until the
                            // next 0x02 clears it.
                            frame_buf = frameDatas.ToArray();

                            rx_result = RxMachineResult.Frame_ok;
                            rx_state = ProtolRxState.E_WAIT_STX;
                        }
                    }
                    
                    break;
            }
            return frame_buf;

        }

        /// <summary>
        /// set_val is in milliseconds. If a frame is in progress and no byte has arrived for at
        /// least that long, the partial frame is returned and the machine goes back to waiting for
        /// 0x02. Returns null while idle or before the limit is reached.
        /// </summary>
        public byte[] rx_machine_timeout(long set_val)
        {
            byte[] ret;

            if (rx_state == ProtolRxState.E_WAIT_STX)
            {
                return null;
            }
            if ((get_tick_ms() - tick_frame_lastbyte) >= set_val)
            {
                if (frameDatas.Count > 0)
                {
                    ret = frameDatas.ToArray();
                    frameDatas.Clear();
                }
                else
                {
                    ret = null;   
                }
                rx_state = ProtolRxState.E_WAIT_STX;
            }
            else
            {
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// GET_IMG ignores data and nlen. USER_DEFINE wraps the first nlen bytes of data in a
        /// frame. Any other command yields null.
        /// </summary>
        public byte[] pack_frame(ProtolCmd cmd, byte[] data, int nlen)
        {
            switch (cmd)
            {
                case ProtolCmd.E_PROTOLCMD_GET_IMG:
                    return pack_frame_crown_req_get_img();
                case ProtolCmd.E_PROTOLCMD_USER_DEFINE:
                    return pack_frame_crown_req_user_data(data,nlen);
                default:
                    break;
            }
            return null;

        }
        ///拆包数据：简单解析，只提供给协议用
        public byte[] Unpack_frame(byte[] by_frame,int frame_len)
        {
            // Checks, in order: more than 3 bytes, 0x03 last, the header form, a length that
            // accounts for every byte, then the checksum. Any failure returns null.
            byte[] ret;
            int real_data_len,check_val;
            int data_start_idx;
            real_data_len = -1;
            if (frame_len <= 3)
            {
                return null;
            }

            if (by_frame[frame_len - 1] != 3)
            {
                return null;
            }

            if (by_frame[1] == 0xff && by_frame[2] == 0xff)
            {
                if (frame_len > 7)
                {
                    real_data_len = by_frame[3] | (by_frame[4] << 8) | (by_frame[5] << 16) | (by_frame[6] << 24);
                }
                else
                {
                    return null;
                }

                data_start_idx = 7;
            }
            else
            {
                real_data_len = by_frame[1] | (by_frame[2] << 8);
                data_start_idx = 3;
            }

            // Header, payload, 2 checksum bytes and the end byte must add up to the whole frame.
            // For example, 02 02 00 10 20 30 00 03 has length 2 and data start 3, and 3 + 2 + 3 =
            // 8.
            if ((data_start_idx + real_data_len + 3) != frame_len)
            {
                return null;
            }


            ret = new byte[real_data_len];
            Buffer.BlockCopy(by_frame, data_start_idx, ret, 0, real_data_len);
            int checksum = calculate_checksum(ret, real_data_len);

            // The checksum sits low byte first right after the payload. In the example above, 0x10
            // + 0x20 = 0x0030 matches bytes 30 00, so the two payload bytes are returned.
            check_val = by_frame[data_start_idx + real_data_len] | (by_frame[data_start_idx + real_data_len + 1] << 8);
            if (checksum == check_val)
            {
                return ret;
            }
            return null;
        }


        /**************************************************
         * ========先实现请求数据类型接口=========
         * ************************************************/

        private static byte[] pack_frame_crown_req_get_img()
        {
            // The image request is this fixed ASCII text, sent as is without the 0x02/0x03
            // framing.
            return Encoding.ASCII.GetBytes("^_^TM00001.");
        }

        private static  byte[] pack_frame_crown_req_user_data(byte[] by_data, int n_len)
        {
            byte[] src_data = by_data;
            byte[] result_data;
            int data_len = n_len;

            // A payload of 0xFFFF bytes or more takes the long length form: 0xFF 0xFF, then 4
            // length bytes.
            int head_len = (data_len >= 0xffff) ? 7 : 3;
            // Total size is header, payload, two checksum bytes and the end byte. For example,
            // payload 01 02 03 becomes 02 03 00 01 02 03 06 00 03.
            result_data = new byte[data_len + head_len + 3];
            result_data[0] = 0x02;
            if (head_len == 7)
            {
                result_data[1] = 0xff;
                result_data[2] = 0xff;
                Buffer.BlockCopy(BitConverter.GetBytes(data_len), 0, result_data, 3, 4);
            }
            else
            {
                result_data[1] = (byte)(data_len & 0xff);
                result_data[2] = (byte)(data_len >> 8 & 0xff);
            }
            // n_len must not exceed by_data.Length, or BlockCopy throws.
            Buffer.BlockCopy(src_data, 0, result_data, head_len, data_len);

            int checksum = calculate_checksum(src_data, data_len);
           
            result_data[head_len + data_len] = (byte)(checksum & 0xff);
            result_data[head_len + 1 + data_len] = (byte)(checksum >> 8 & 0xff);
            result_data[head_len + 2 + data_len] = 0x03;

            return result_data;
        }

    }
}
