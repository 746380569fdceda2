/*
 * Runs request and response exchanges with a device over one serial port. A typical call discards
 * buffered bytes, writes a command framed by protocol_crown.packet_cmd, waits for a single ACK
 * byte, reads an STX frame carrying length, payload and checksum, and answers ACK or NACK
 * according to whether the payload text begins with the command string. PortReadTimeOut polls the
 * port against a millisecond deadline, and the two frame readers build on it to decode 2-byte or
 * extended 4-byte lengths and verify the 16-bit additive checksum. Config, test flag and serial
 * number calls are thin wrappers over Cmd_ReadData_Normal and Cmd_WriteData_Normal.
 */
using System;
using System.Text;
using System.IO.Ports;

using System.Windows.Forms;

namespace crown_protocol
{
  public class protocol
  {
    /// <summary>
    /// Shared by every exchange; each public call discards the port's buffered input and output
    /// first, so calls assume they have the port to themselves.
    /// </summary>
    SerialPort port = null;
    public protocol(SerialPort port)
    {
      this.port = port;
    }
    
    /// <summary>
    /// Milliseconds from DateTime.Now ticks (10,000 ticks of 100 ns per ms), truncated to 32 bits;
    /// PortReadTimeOut only uses differences, and uint subtraction keeps those right across the
    /// wrap.
    /// </summary>
    uint get_tick_ms()
    {
      return (uint)(System.DateTime.Now.Ticks/10000);
    }

    /// <summary>
    /// Polls until exactly count bytes have arrived or timeout milliseconds have elapsed, sleeping
    /// 50 ms whenever nothing is waiting, and throws on timeout or a negative count. The returned
    /// array is always exactly count long, since it grows only up to count and is returned once
    /// recv_len reaches count. Elapsed time is checked after each poll, so a call can overrun
    /// timeout by up to one sleep.
    /// </summary>
    byte[] PortReadTimeOut(int count, int timeout)
    {
      if (count < 0)
      {
        throw new Exception("read length error");
      }
      // Starts no larger than the driver's read buffer and grows on demand, so a large count does
      // not allocate its full size before any data arrives.
      byte[] by_recv_data = new byte[Math.Min(count, Math.Max(port.ReadBufferSize, 1))];
      int recv_len = 0;
      int read_len;
      
      uint tick_start = get_tick_ms();
      uint tick_ms = 0;
      while (timeout > tick_ms)
      {
        if (port.BytesToRead > 0)
        {
          if( recv_len!=count )
          {
            read_len = count - recv_len;
            // Limits the read to what is already buffered, so port.Read returns without waiting.
            if(read_len >= port.BytesToRead){
              read_len = port.BytesToRead;
            }
            if (recv_len + read_len > by_recv_data.Length)
            {
              // Doubles the buffer, or jumps straight to the needed size, capped at count; e.g.
              // count 10000, buffer 4096, 4000 received and 1000 available gives 8192.
              long new_len = Math.Max((long)by_recv_data.Length * 2, (long)recv_len + read_len);
              Array.Resize(ref by_recv_data, (int)Math.Min((long)count, new_len));
            }
            recv_len+=port.Read(by_recv_data,recv_len,read_len);
          }
        }
        else
        {
          System.Threading.Thread.Sleep(50);
        }
        
        if( recv_len==count )
        {
          return by_recv_data;
        }
        
        tick_ms = get_tick_ms()-tick_start;
        
      }
      throw new Exception("read timeout");
    }
    void PortResponseAck(byte ackValue)
    {
      byte[] ackData = new byte[1];
      ackData[0] = ackValue;
      port.Write(ackData, 0, 1);
    }
    /// <summary>
    /// Result of PortReadFrameTimeout_New; data is set only for a frame whose checksum matched.
    /// </summary>
    public struct ReceiveDataUnpack
    {
      /*
      type:  0 fail
      5  ack
      21 nack
      2  data
      */
      public byte type;
      public byte[] data;
    }
    /// <summary>
    /// Reads one reply: a lone ACK or NACK byte, or an STX frame of length, payload and 3 trailing
    /// bytes of which the first two are the little-endian checksum. Each sub-read gets the full
    /// timeout, so a frame can take several times timeout overall. Exceptions are logged and
    /// swallowed; because type is set to STX before the payload is read, a failed frame comes back
    /// as type STX with data null, which is why callers test both.
    /// </summary>
    ReceiveDataUnpack PortReadFrameTimeout_New(int timeout)
    {
      
      ReceiveDataUnpack receiveData;
      receiveData.type = 0;
      receiveData.data = null;
      
      try
      {
        byte[] recvByte = PortReadTimeOut(1, timeout);
        
        if (protocol_crown.PROTOCOL_CROWN_ACK == recvByte[0] || protocol_crown.PROTOCOL_CROWN_NACK == recvByte[0])
        {
          receiveData.type = recvByte[0];
          return receiveData;
        }
        else if (protocol_crown.PROTOCOL_CROWN_STX == recvByte[0])
        {
          byte[] len_bytes = PortReadTimeOut(2, timeout);
          receiveData.type= protocol_crown.PROTOCOL_CROWN_STX;
          
          int n_count;
          // 0xFFFF in the 16-bit field announces two more length bytes as bits 16 to 31, with the
          // first two still forming the low half; e.g. FF FF 10 00 gives 0x0010FFFF. A result with
          // the top bit set is negative, which PortReadTimeOut rejects.
          if(255==len_bytes[0] && 255==len_bytes[1])
          {
            byte[] ext_len_bytes = PortReadTimeOut(2, timeout);
            n_count = len_bytes[0];
            n_count |= len_bytes[1] << 8;
            n_count |= ext_len_bytes[0] << 16;
            n_count |= ext_len_bytes[1] << 24;
          }
          else
          {
            n_count = len_bytes[0];
            n_count |= len_bytes[1] << 8;
          }
          
          byte[] payload = PortReadTimeOut(n_count, timeout);
          byte[] crc_bytes = PortReadTimeOut(3, timeout);
          int read_crc = crc_bytes[0] | (crc_bytes[1] << 8);
          
          // Masked to 16 bits to match the two checksum bytes on the wire; the third trailing byte
          // is read but not checked.
          int calc_crc = 65535 & protocol_crown.calculate_checksum(payload, payload.Length);
          if (read_crc == calc_crc)
          {
            receiveData.data = payload;
            return receiveData;
          }
          else
          {
            throw new Exception("frame check err.");
          }
        }
      }
      catch (Exception e)
      {
        System.Console.WriteLine(e.ToString());
      }
      return receiveData;
    }
    /// <summary>
    /// Same reception as PortReadFrameTimeout_New, but returns the one-byte ACK or NACK array or
    /// the payload, and null on timeout, checksum mismatch, or a lead byte that is none of ACK,
    /// NACK or STX.
    /// </summary>
    byte[] PortReadFrameTimeout(int timeout)
    {
      try
      {
        byte[] recvByte = PortReadTimeOut(1, timeout);
        
        if (protocol_crown.PROTOCOL_CROWN_ACK == recvByte[0] || protocol_crown.PROTOCOL_CROWN_NACK == recvByte[0])
        {

          return recvByte;
        }
        else if (protocol_crown.PROTOCOL_CROWN_STX == recvByte[0])
        {
          byte[] len_bytes = PortReadTimeOut(2, timeout);
          
          
          int n_count;
          if(255==len_bytes[0] && 255==len_bytes[1])
          {
            byte[] ext_len_bytes = PortReadTimeOut(2, timeout);
            n_count = len_bytes[0];
            n_count |= len_bytes[1] << 8;
            n_count |= ext_len_bytes[0] << 16;
            n_count |= ext_len_bytes[1] << 24;
          }
          else
          {
            n_count = len_bytes[0];
            n_count |= len_bytes[1] << 8;
          }
          
          byte[] payload = PortReadTimeOut(n_count, timeout);
          byte[] crc_bytes = PortReadTimeOut(3, timeout);
          int read_crc = crc_bytes[0] | (crc_bytes[1] << 8);
          int calc_crc;
          
          calc_crc = 65535 & protocol_crown.calculate_checksum(payload, payload.Length);
          
          if (read_crc == calc_crc)
          {
            return payload;
          }
          else
          {
            throw new Exception("frame check err.");
          }
        }
      }
      catch (Exception e)
      {
        System.Console.WriteLine(e.ToString());
      }
      return null;
    }
    
    /***********
    *
    * main api
    *
    ************/
    public ProtocolData_ProductInfo ReadProductInfo()
    {
      // Discards stale bytes, sends the command frame, expects an ACK within 1000 ms, reads the
      // response frame within 1000 ms, then answers ACK when the text parses or NACK otherwise.
      port.DiscardInBuffer();
      port.DiscardOutBuffer();
      
      //send_cmd
      byte[] cmd_req = protocol_crown.packet_cmd("$>:TMDEF02.<$");
      port.Write(cmd_req, 0, cmd_req.Length);
      cmd_req = PortReadFrameTimeout(1000);
      if (cmd_req != null && cmd_req[0] == protocol_crown.PROTOCOL_CROWN_ACK)
      { }
      else//err
      {
        return null;
      }
      
      cmd_req = PortReadFrameTimeout(1000);
      if (cmd_req != null)
      {
      }
      else //err
      {
        return null;
      }
      
      string resp_str = Encoding.ASCII.GetString(cmd_req);
      ProtocolData_ProductInfo prd = protocol_cmd.ParserCmd_ProductInfo(resp_str);
      if(prd!=null)
      {
          cmd_req = new byte[1];
          cmd_req[0] = protocol_crown.PROTOCOL_CROWN_ACK;
          port.Write(cmd_req, 0, cmd_req.Length);
      }
      else
      {
          cmd_req = new byte[1];
          cmd_req[0] = protocol_crown.PROTOCOL_CROWN_NACK;
          port.Write(cmd_req, 0, cmd_req.Length);
      }
      return prd;
    }
    
    public string SetLogLevel(int level)
    {
      string cmd_str;
      // Levels 0 and 1 share one command; 5 and any other value, e.g. 7 or -1, select the off
      // command.
      switch (level)
      {
        case 0:
        case 1:
          cmd_str = protocol_cmd.str_cmd_log_lvl_1;
          break;
        case 2:
          cmd_str = protocol_cmd.str_cmd_log_lvl_2;
          break;
        case 3:
          cmd_str = protocol_cmd.str_cmd_log_lvl_3;
          break;
        case 4:
          cmd_str = protocol_cmd.str_cmd_log_lvl_4;
          break;
        case 5:
        default:
          cmd_str = protocol_cmd.str_cmd_log_lvl_off;
          break;
      }
      
      port.DiscardInBuffer();
      port.DiscardOutBuffer();
      
      //send_cmd
      byte[] cmd_req = protocol_crown.packet_cmd(cmd_str);
      port.Write(cmd_req, 0, cmd_req.Length);
      cmd_req = PortReadFrameTimeout(1000);
      if (cmd_req != null && cmd_req[0] ==  protocol_crown.PROTOCOL_CROWN_ACK)
      { }
      else//err
      {
        return null;
      }
      
      cmd_req = PortReadFrameTimeout(1000);
      if (cmd_req != null)
      {
      }
      else //err
      {
        return null;
      }
      
      string resp_str = Encoding.ASCII.GetString(cmd_req);
      // The device echoes the command at the start of its response; only then is the exchange
      // ACKed and the command string returned.
      if (resp_str.IndexOf(cmd_str) == 0)
      {
        cmd_req = new byte[1];
        cmd_req[0] =  protocol_crown.PROTOCOL_CROWN_ACK;
        port.Write(cmd_req, 0, cmd_req.Length);
        
        return cmd_str;
      }
      else
      {
        cmd_req = new byte[1];
        cmd_req[0] =  protocol_crown.PROTOCOL_CROWN_NACK;
        port.Write(cmd_req, 0, cmd_req.Length);
      }
      return null;
    }
    
    /// <summary>
    /// True only when the ACK arrives and the response starts with cmd, and the device is sent ACK
    /// or NACK to match.
    /// </summary>
    public bool ControlCmdNoData(string cmd)
    {
      port.DiscardInBuffer();
      port.DiscardOutBuffer();
      
      //send_cmd
      byte[] cmd_req = protocol_crown.packet_cmd(cmd);
      port.Write(cmd_req, 0, cmd_req.Length);
      cmd_req = PortReadFrameTimeout(1000);
      if (cmd_req != null && cmd_req[0] == protocol_crown.PROTOCOL_CROWN_ACK)
      { }
      else//err
      {
        return false;
      }
      
      cmd_req = PortReadFrameTimeout(1000);
      if (cmd_req != null)
      {
      }
      else //err
      {
        return false;
      }
      
      string resp_str = Encoding.ASCII.GetString(cmd_req);
      if (resp_str.IndexOf(cmd) == 0)
      {
        cmd_req = new byte[1];
        cmd_req[0] =  protocol_crown.PROTOCOL_CROWN_ACK;
        port.Write(cmd_req, 0, cmd_req.Length);
        return true;
      }
      else
      {
        cmd_req = new byte[1];
        cmd_req[0] =  protocol_crown.PROTOCOL_CROWN_NACK;
        port.Write(cmd_req, 0, cmd_req.Length);
      }
      return false;
    }
    /// <summary>
    /// Three frames follow the command: an ACK within 1000 ms, a data frame within 2000 ms that is
    /// copied and ACKed, and a response frame within 2000 ms. The response gets an ACK on arrival
    /// and a second ACK or NACK after the echo check, and the copied data is returned whichever way
    /// that check goes.
    /// </summary>
    public byte[] Cmd_ReadData_Normal(string cmd)
    {
      port.DiscardInBuffer();
      port.DiscardOutBuffer();
      
      //send_cmd
      byte[] cmd_req = protocol_crown.packet_cmd(cmd);
      port.Write(cmd_req, 0, cmd_req.Length);
      protocol.ReceiveDataUnpack recvData = PortReadFrameTimeout_New(1000);
      if(recvData.type!=protocol_crown.PROTOCOL_CROWN_ACK)
      {
        return null;
      }
      
      //recv config
      recvData = PortReadFrameTimeout_New(2000);
      byte[] config_bytes;
      if (recvData.type == protocol_crown.PROTOCOL_CROWN_STX && recvData.data != null)
      {
        //recvData.type is 2
        config_bytes = new byte[recvData.data.Length];
        System.Buffer.BlockCopy(recvData.data, 0, config_bytes, 0, recvData.data.Length);
        PortResponseAck(protocol_crown.PROTOCOL_CROWN_ACK);
      }
      else//err
      {
        return null;
      }
      
      //recv resp
      recvData = PortReadFrameTimeout_New(2000);
      if (recvData.type == protocol_crown.PROTOCOL_CROWN_STX && recvData.data != null)
      {
        PortResponseAck(protocol_crown.PROTOCOL_CROWN_ACK);
      }
      else //err
      {
        return null;
      }
      
      string resp_str = Encoding.ASCII.GetString(recvData.data);
      if (resp_str.IndexOf(cmd) == 0)
      {
        PortResponseAck(protocol_crown.PROTOCOL_CROWN_ACK);
      }
      else
      {
        PortResponseAck(protocol_crown.PROTOCOL_CROWN_NACK);
      }
      return config_bytes;
    }
    
    /// <summary>
    /// Sends the ASCII command followed directly by the raw data as one frame payload, then waits
    /// up to 4000 ms for the response. The response is ACKed on arrival; the result is true only if
    /// its text starts with cmd, and no NACK is sent on a mismatch.
    /// </summary>
    public bool Cmd_WriteData_Normal(string cmd,byte[] data)
    {
      port.DiscardInBuffer();
      port.DiscardOutBuffer();
      
      byte[] cmdbytes = Encoding.ASCII.GetBytes(cmd);
      
      byte[] send_cmd_bytes = new byte[cmdbytes.Length+data.Length];
      System.Buffer.BlockCopy(cmdbytes, 0, send_cmd_bytes, 0, cmdbytes.Length);
      System.Buffer.BlockCopy(data, 0, send_cmd_bytes, cmdbytes.Length, data.Length);
      
      //send_cmd
      byte[] cmd_req = protocol_crown.packet_cmd(send_cmd_bytes,send_cmd_bytes.Length);
      port.Write(cmd_req, 0, cmd_req.Length);
      protocol.ReceiveDataUnpack recvData = PortReadFrameTimeout_New(1000);
      if (recvData.type != protocol_crown.PROTOCOL_CROWN_ACK)
      {
        return false;
      }

      //recv resp
      recvData = PortReadFrameTimeout_New(4000);
      if (recvData.type == protocol_crown.PROTOCOL_CROWN_STX && recvData.data != null)
      {
        PortResponseAck(protocol_crown.PROTOCOL_CROWN_ACK);
      }
      else //err
      {
        return false;
      }
      
      string resp_str = Encoding.ASCII.GetString(recvData.data);
      if(resp_str.IndexOf(cmd) == 0)
      {
        return true;
      }

      return false;
    }
    
    /// <summary>
    /// After the ACK, an echo frame is ACKed or NACKed but the call continues either way, then the
    /// decode result frame is awaited for up to 4000 ms, ACKed and returned as raw bytes.
    /// </summary>
    public byte[] ScanDecodeByCmd()
    {
      port.DiscardInBuffer();
      port.DiscardOutBuffer();
      
      //send_cmd
      byte[] cmd_req = protocol_crown.packet_cmd(protocol_cmd.str_cmd_decode_by_cmd);
      port.Write(cmd_req, 0, cmd_req.Length);
      cmd_req = PortReadFrameTimeout(1000);
      if (cmd_req != null && cmd_req[0] == protocol_crown.PROTOCOL_CROWN_ACK)
      { }
      else//err
      {
        return null;
      }
      //recv resp
      cmd_req = PortReadFrameTimeout(1000);
      if (cmd_req != null)
      {
        string resp_str = Encoding.ASCII.GetString(cmd_req);
        if (resp_str.IndexOf(protocol_cmd.str_cmd_decode_by_cmd) == 0)
        {
          PortResponseAck(protocol_crown.PROTOCOL_CROWN_ACK);
        }
        else
        {
          PortResponseAck(protocol_crown.PROTOCOL_CROWN_NACK);
        }
      }
      else //err
      {
        return null;
      }

      cmd_req = PortReadFrameTimeout(4000);
      if (cmd_req != null)
      {
        PortResponseAck(protocol_crown.PROTOCOL_CROWN_ACK);
      }
      else //err
      {
        return null;
      }
      return cmd_req;
    }
    
    /// <summary>
    /// Returns the command string when the 2000 ms response echoes it, otherwise null after sending
    /// NACK.
    /// </summary>
    public string EnterTestMode()
    {
      port.DiscardInBuffer();
      port.DiscardOutBuffer();
      
      //send_cmd
      byte[] cmd_req = protocol_crown.packet_cmd(protocol_cmd.str_cmd_enter_test_mode);
      port.Write(cmd_req, 0, cmd_req.Length);
      cmd_req = PortReadFrameTimeout(1000);
      if (cmd_req == null || cmd_req[0] != protocol_crown.PROTOCOL_CROWN_ACK)//err
      {
        return null;
      }
      
      //recv resp
      cmd_req = PortReadFrameTimeout(2000);
      if (cmd_req == null)//err
      {
        return null;
      }
      
      string resp_str = Encoding.ASCII.GetString(cmd_req);
      cmd_req = new byte[1];
      if (resp_str.IndexOf(protocol_cmd.str_cmd_enter_test_mode) == 0)
      {
        cmd_req[0] = protocol_crown.PROTOCOL_CROWN_ACK;
        port.Write(cmd_req, 0, cmd_req.Length);
        return protocol_cmd.str_cmd_enter_test_mode;
      }
      cmd_req[0] = protocol_crown.PROTOCOL_CROWN_NACK;
      port.Write(cmd_req, 0, cmd_req.Length);
      return null;
    }
    
    public bool EnterBootMode()
    {
      port.DiscardInBuffer();
      port.DiscardOutBuffer();
      
      // Builds the frame, then drains frames already in flight with 100 ms reads until one fails,
      // so a leftover reply is not taken for this command's ACK.
      byte[] cmd_req = protocol_crown.packet_cmd(protocol_cmd.str_cmd_enter_boot);
      //drop pending frames
      while (PortReadFrameTimeout(100) != null)
      {
      }
      
      //send_cmd
      port.Write(cmd_req, 0, cmd_req.Length);
      cmd_req = PortReadFrameTimeout(1000);
      if (cmd_req == null || cmd_req[0] != protocol_crown.PROTOCOL_CROWN_ACK)//err
      {
        return false;
      }
      
      //recv resp
      cmd_req = PortReadFrameTimeout(2000);
      if (cmd_req == null)//err
      {
        return false;
      }
      
      // No ACK or NACK is sent back after this echo, unlike the other commands.
      string resp_str = Encoding.ASCII.GetString(cmd_req);
      return resp_str.IndexOf(protocol_cmd.str_cmd_enter_boot) == 0;
    }
    
    public ProtocolConfigFile DefaultConfig_Read()
    {
      // ParserCmd_Config reads the data frame as ASCII text with a hex list after config:, and the
      // constructor validates the resulting bytes, leaving ByteData null if they fail.
      byte[] cfg_bytes = Cmd_ReadData_Normal(protocol_cmd.str_cmd_read_default_config);
      string cfg_str = Encoding.ASCII.GetString(cfg_bytes);
      cfg_bytes = protocol_cmd.ParserCmd_Config(cfg_str);
      return new ProtocolConfigFile(cfg_bytes);
    }
    
    public bool DefaultConfig_Write(byte[] byCfgData)
    {
      return Cmd_WriteData_Normal(protocol_cmd.str_cmd_write_default_config, byCfgData);
    }
    
    public byte[] TestFlag_Read()
    {
      return Cmd_ReadData_Normal(protocol_cmd.str_cmd_test_flag_read);
    }
    
    public bool TestFlag_Write(byte[] data)
    {
      return Cmd_WriteData_Normal(protocol_cmd.str_cmd_test_flag_write, data);
    }
    
    public string ProductSN_Read()
    {
      // Null on a failed exchange; otherwise the data bytes decoded as ASCII, with an empty string
      // if decoding throws.
      byte[] sn_bytes = Cmd_ReadData_Normal(protocol_cmd.str_cmd_product_sn_read);
      if (sn_bytes == null)
      {
        return null;
      }
      
      string sn_str;
      try
      {
        sn_str = Encoding.ASCII.GetString(sn_bytes);
      }
      catch (Exception e)
      {
        System.Console.WriteLine(e.ToString());
        sn_str = "";
      }
      return sn_str;
    }
    
    public bool ProductSN_Write(string sn)
    {
      return Cmd_WriteData_Normal(protocol_cmd.str_cmd_product_sn_write, Encoding.ASCII.GetBytes(sn));
    }
    
    public string ScanCodeOnce()
    {
      return null;
    }
    
  }
}
