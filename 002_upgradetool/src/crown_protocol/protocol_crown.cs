/*
 * Builds the frame used in both directions: STX, 16-bit little-endian payload length, payload,
 * 16-bit little-endian checksum and ETX. The checksum is the plain sum of the payload bytes kept
 * to 16 bits; e.g. payload 41 42 gives 02 02 00 41 42 83 00 03.
 */
using System;

namespace crown_protocol
{
  class protocol_crown
  {
    public const byte PROTOCOL_CROWN_ACK = 0x5;
    public const byte PROTOCOL_CROWN_NACK = 0x15;

    public const byte PROTOCOL_CROWN_STX = 0x02;
    public const byte PROTOCOL_CROWN_ETX = 0x03;
    
    public static int calculate_checksum(byte[] buffer, int count)
    {
      int chksum = 0x0;
      int i = 0;
 
      while (count-- > 0) 
      {
        chksum += buffer[i++];
      }
      return chksum & 0xFFFF;
    }
    
    public static byte[] packet_cmd(byte[] by_data,int n_len)
    {
      byte[] send_data;
      
      send_data = new byte[n_len+6];
      
      send_data[0] = PROTOCOL_CROWN_STX;
      send_data[1] = (byte)( n_len & 0xff );
      send_data[2] =(byte)((  n_len >> 8 )& 0xff );
      
      System.Buffer.BlockCopy(by_data, 0, send_data, 3, (n_len&0xffff));
      
      int n_crc = calculate_checksum(by_data,n_len);
      send_data[3+n_len] = (byte)(n_crc&0xff);
      send_data[4+n_len] = (byte)((n_crc>>8)&0xff);
      send_data[5+n_len] = PROTOCOL_CROWN_ETX;
      
      return send_data;
    }
    
    public static byte[] packet_cmd(string str_cmd)
    {
      
      byte[] by_tmp = protocol_cmd.get_cmd_byte(str_cmd);
      return packet_cmd(by_tmp,by_tmp.Length);
    }
  }
}
