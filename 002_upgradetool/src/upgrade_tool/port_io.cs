/*
 * Wraps a SerialPort passed in by the caller and adds polling reads that time out; it never opens
 * or closes the port itself. Elapsed time comes from a 32-bit millisecond tick taken from
 * DateTime.Now. read_time_out either returns exactly the requested number of bytes or throws.
 * read_line_time_out gathers bytes until it sees a newline, fills 4096 bytes, or runs out of time.
 */
using System;
using System.Timers;
using System.IO.Ports;

namespace upgrade_tool
{
    public class port_io 
    {
        SerialPort port = null;
        UInt32 get_tick_ms()
        {
            // Truncating to 32 bits makes the tick wrap about every 49.7 days; the unsigned
            // subtraction in the callers still gives the right elapsed time across one wrap.
            return (UInt32)(DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
        }

        public port_io(SerialPort port)
        {
            this.port = port;
        }
        public void recv_buff_clear()
        {
            port.DiscardInBuffer();
        }
        public void write_bytes(byte[] bydata, int offset, int len)
        {
            port.Write(bydata, offset, len);
        }
        public byte[] read_time_out(int count, int timeout)
        {
            byte[] buff = new byte[count];
            int recv_count = 0;
            int read_count = 0;
            UInt32 t1 = get_tick_ms();
            UInt32 dt = 0;

            // The timeout is in milliseconds. A timeout of zero or less skips the loop and throws
            // at once.
            while (timeout > dt)
            {
                if (port.BytesToRead > 0)
                {
                        
                    if (recv_count != count)
                    {
                        read_count = count - recv_count;
                        // Limiting the read to the bytes already buffered means Read does not wait
                        // for more data. For example, with count 10, 4 bytes already received and
                        // 3 buffered, it reads 3.
                        if (read_count >= port.BytesToRead)
                            read_count = port.BytesToRead;
                        recv_count += port.Read(buff, recv_count, read_count);
                            
                    }
                }
                else
                    System.Threading.Thread.Sleep(10);
                if (recv_count == count)//read completed
                    return buff;

                dt = (get_tick_ms() - t1);

            }
            // Any bytes received before the timeout are discarded.
            throw new Exception("read timeout");
        }
        public int recv_buff_count()
        {
            return port.BytesToRead;
        }
        public byte[] read_bytes(int count)
        {
            // Read returns whatever is available up to count, so the result can be shorter than
            // requested; null means nothing was read.
            if (count > port.ReadBufferSize)
                count = port.ReadBufferSize;
            byte[] buff = new byte[count];
            count = port.Read(buff, 0, count);
            if (count > 0)
            {
                byte[] retbuff = new byte[count];
                Buffer.BlockCopy(buff, 0, retbuff, 0, count);
                return retbuff;
            }
            return null;
        }

        public byte[] read_line_time_out(int timeout)
        {
            byte[] buff = new byte[4096];
            int recv_count = 0;
            int read_count = 0;
            UInt32 t1 = get_tick_ms();
            UInt32 dt = 0;


            while (timeout > dt)   //pkt time out
            {
               
                if (port.BytesToRead > 0)
                {
                    // Reading one byte at a time lets the loop check every byte for the newline
                    // and leaves any later bytes in the port's buffer.
                    read_count = 1;
                    recv_count += port.Read(buff, recv_count, read_count);

                    if (recv_count > 0)
                    {
                        if (buff[recv_count - 1] == '\n')
                            break;
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(5);
                }
                // The loop stops when the 4096-byte buffer is full, even if no newline has
                // arrived.
                if (recv_count >= 4096)
                    break;
                dt = (get_tick_ms() - t1);
            }
            // The returned bytes include the trailing newline when one was seen. On timeout a
            // partial line is returned, and null is returned if nothing arrived.
            if (recv_count > 0)
            {
                byte[] buffret = new byte[recv_count];
                Buffer.BlockCopy(buff, 0, buffret, 0, recv_count);
                return buffret;
            }
            return null;
        }
    }

}
