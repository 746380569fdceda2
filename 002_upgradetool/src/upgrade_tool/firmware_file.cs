/*
 * Parses and checks a firmware image held in memory. The first 32 bytes are a big-endian header
 * with magic, data length, a CRC32 and an MD5 of the data that follows; the next 224 bytes
 * describe the payload, and the payload area follows them. parser_bytes verifies the MD5 before
 * loading the body, whose loader extracts the payload and compares its CRC-32 with the stored
 * value; any failure throws. load_file reads a file from disk and turns every error into null.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Force.Crc32;

namespace upgrade_tool
{
  /// <summary>
  /// Header fields by offset: 0 magic, 4 data_len, 8 to 11 skipped, 12 crc32, 16 to 31 MD5; all
  /// integers big-endian.
  /// </summary>
  class firmware_file_head
  {
    uint magic;
    uint data_len;
    byte[] by_md5;      
    uint crc32;

    
    public uint Magic
    {
      get{
        return magic;
      }
    }
    public uint Data_len
    {
      get{
        return data_len;
      }
    }
    public byte[] MD5
    {
      get{
        return by_md5;
      }
    }
    public uint CRC32
    {
      get{
        return crc32;
      }
    }
    
    /// <summary>
    /// Private, so instances come only from load_bytes.
    /// </summary>
    private firmware_file_head(){//private
    }

    /*
    *
    * just 32Bytes
    *
    */
    public static firmware_file_head load_bytes(byte[] by_data,int n_offset,int n_len)
    {
      firmware_file_head ff_head = new firmware_file_head();


      if(n_len<32)
      {
        //file len err
        throw new Exception("len error < 32.");
      }

      // Reads from the start of by_data whatever n_offset was passed; parser_bytes passes 0.
      n_offset = 0;
      // Big-endian assembly: bytes 00 00 01 00 give 256.
      ff_head.magic = (uint)by_data[n_offset++] << 24;
      ff_head.magic |= (uint)by_data[n_offset++] << 16;
      ff_head.magic |= (uint)by_data[n_offset++] << 8;
      ff_head.magic |= (uint)by_data[n_offset++] ;
      
      ff_head.data_len = (uint)by_data[n_offset++] << 24;
      ff_head.data_len |= (uint)by_data[n_offset++] << 16;
      ff_head.data_len |= (uint)by_data[n_offset++] << 8;
      ff_head.data_len |= (uint)by_data[n_offset++] ;
      
      n_offset+=4;
      
      ff_head.crc32 = (uint)by_data[n_offset++] << 24;
      ff_head.crc32 |= (uint)by_data[n_offset++] << 16;
      ff_head.crc32 |= (uint)by_data[n_offset++] << 8;
      ff_head.crc32 |= (uint)by_data[n_offset++] ;
      
      
      ff_head.by_md5 = new byte[16];
      System.Buffer.BlockCopy(by_data, n_offset, ff_head.by_md5, 0, 16);
      
      n_offset+=16;
      return ff_head;
    }
  }
  /// <summary>
  /// Body header offsets, relative to its start: 0 notes (64 bytes), 64 date and time in BCD, 72
  /// src_data_len, 76 src_data_crc, 80 enc_data_len, 84 enc_data_offset, 88 enc_flag, 92 project
  /// code (16), 108 hardware code (16); the payload area begins at 224.
  /// </summary>
  class firmware_file_body
  {
    string str_notes;
    uint year;
    uint mon;
    uint day;
    uint hour;
    uint min;
    uint sec;
    uint src_data_len;
    uint src_data_crc;
    uint enc_data_len;
    uint enc_data_offset;
    uint enc_flag;
    string project_code;
    string hardware_code;
    byte[] enc_data;
    
    
    public string PROJECT_code
    {
      get{
        return project_code;
      }
    }
    public string STR_notes
    {
      get{
        return str_notes;
      }
    }
    private firmware_file_body(){//private
    }

    /// <summary>
    /// n_offset is where the body header starts in by_data and n_len the bytes available from
    /// there; parser_bytes passes 32 and the remaining length. Throws when fewer than 224 bytes
    /// remain, when enc_data_len plus 224 exceeds n_len, or when the payload's CRC-32 does not
    /// match.
    /// </summary>
    public static firmware_file_body load_bytes(byte[] by_data,int n_offset,int n_len)
    {

      firmware_file_body ff_body = new firmware_file_body();
      uint crc_calc;
      byte[] by_tmp = new byte[128];
      int n_body_offset = n_offset + 224;


      if(n_len<(256-32))
      {
        //file len err
        throw new Exception("len error < (256-32).");
      }
      

      
      System.Buffer.BlockCopy(by_data, n_offset, by_tmp, 0, ( 64 ));
      by_tmp[64]=0;
      try{
        // Text fields are fixed width and NUL-padded; removing every NUL leaves the visible
        // characters.
        ff_body.str_notes = System.Text.Encoding.ASCII.GetString(by_tmp,0,64).Replace("\0", "");
      }
      catch{
        ff_body.str_notes = "";
      }
      
      n_offset+=64;
      
      System.Buffer.BlockCopy(by_data, n_offset, by_tmp, 0, 8 );

      
      // Each byte is two BCD digits, high nibble tens: 0x59 reads as 59. The year spans two bytes,
      // so 0x12 0x34 gives 1234; the eighth byte of the block is not used.
      ff_body.year = (uint)(((by_tmp[0]>>4)&0x0f)*10) + (uint)(by_tmp[0]&0x0f);
      ff_body.year*=100;
      ff_body.year+= (uint)(((by_tmp[1]>>4)&0x0f)*10) + (uint)(by_tmp[1]&0x0f);
      ff_body.mon = (uint)(((by_tmp[2]>>4)&0x0f)*10) + (uint)(by_tmp[2]&0x0f);
      ff_body.day = (uint)(((by_tmp[3]>>4)&0x0f)*10) + (uint)(by_tmp[3]&0x0f);
      ff_body.hour = (uint)(((by_tmp[4]>>4)&0x0f)*10) + (uint)(by_tmp[4]&0x0f);
      ff_body.min = (uint)(((by_tmp[5]>>4)&0x0f)*10) + (uint)(by_tmp[5]&0x0f);
      ff_body.sec = (uint)(((by_tmp[6]>>4)&0x0f)*10) + (uint)(by_tmp[6]&0x0f);
      n_offset+=8;

      ff_body.src_data_len = (uint)by_data[n_offset++] << 24;
      ff_body.src_data_len |= (uint)by_data[n_offset++] << 16;
      ff_body.src_data_len |= (uint)by_data[n_offset++] << 8;
      ff_body.src_data_len |= (uint)by_data[n_offset++] ;
      
      ff_body.src_data_crc = (uint)by_data[n_offset++] << 24;
      ff_body.src_data_crc |= (uint)by_data[n_offset++] << 16;
      ff_body.src_data_crc |= (uint)by_data[n_offset++] << 8;
      ff_body.src_data_crc |= (uint)by_data[n_offset++] ;


      ff_body.enc_data_len = (uint)by_data[n_offset++] << 24;
      ff_body.enc_data_len |= (uint)by_data[n_offset++] << 16;
      ff_body.enc_data_len |= (uint)by_data[n_offset++] << 8;
      ff_body.enc_data_len |= (uint)by_data[n_offset++] ;
      
      ff_body.enc_data_offset = (uint)by_data[n_offset++] << 24;
      ff_body.enc_data_offset |= (uint)by_data[n_offset++] << 16;
      ff_body.enc_data_offset |= (uint)by_data[n_offset++] << 8;
      ff_body.enc_data_offset |= (uint)by_data[n_offset++] ;
      
      // enc_flag is a single byte followed by 3 skipped bytes, which puts the project code at
      // offset 92.
      ff_body.enc_flag = (uint)by_data[n_offset++]&0xff;
      
      n_offset+=3;
      
      System.Buffer.BlockCopy(by_data, n_offset, by_tmp, 0, 16 );
      by_tmp[16] = 0;
      try {
        ff_body.project_code = System.Text.Encoding.ASCII.GetString(by_tmp,0,16).Replace("\0", "");
      }
      catch{
        ff_body.project_code = "";
      }

      n_offset+=16;
      
      System.Buffer.BlockCopy(by_data, n_offset, by_tmp, 0, 16 );
      by_tmp[16] = 0;
      try {
        ff_body.hardware_code = System.Text.Encoding.ASCII.GetString(by_tmp,0,16).Replace("\0", "");
      }
      catch{
        ff_body.hardware_code = "";
      }
      n_offset+=16;
      
      
      n_offset = n_body_offset;
      if ((ff_body.enc_data_len + 224) > n_len)
      {
        throw new Exception("Data Len Error" + String.Format("{0:D} - {1:D}", ff_body.enc_data_len + 224, n_len));
      }
      
        ff_body.enc_data = new byte[ff_body.enc_data_len];
        // Payload offsets count from the end of the 224-byte body header, so the payload starts at
        // by_data[n_offset + 224 + enc_data_offset].
        System.Buffer.BlockCopy(by_data, (n_body_offset + (int)ff_body.enc_data_offset), ff_body.enc_data, 0, (int)ff_body.enc_data_len);
      
      
      // CRC-32 from Force.Crc32 over the payload as stored, compared with src_data_crc.
      crc_calc = Force.Crc32.Crc32Algorithm.Compute(ff_body.enc_data);
      if (crc_calc != ff_body.src_data_crc )
      {
        throw new Exception("src data crc err.");
      }      
      return ff_body;
    }
  }
  class firmware_file
  {
    firmware_file_head file_head;
    firmware_file_body file_body;
    
    byte[] by_src_data;
    
    public byte[] SRC_BYTES
    {
      get{
        return by_src_data;
      }
    }
    public firmware_file_head FILE_HEAD
    {
      get{
        return file_head;
      }
    }
    
    public firmware_file_body FILE_BODY
    {
      get{
        return file_body;
      }
    }

    /// <summary>
    /// Checks in order: a 32-byte header, data_len bytes present after it, the MD5 of those bytes
    /// against the header, then the body. On success keeps a copy of the whole input in SRC_BYTES;
    /// any failure throws.
    /// </summary>
    public static firmware_file parser_bytes(byte[] by_file_data)
    {
      int n_offset = 0x20;
      firmware_file_head file_head = firmware_file_head.load_bytes(by_file_data,0,by_file_data.Length);

      // Data_len is uint and n_offset an int variable, so the sum is computed as long and cannot
      // wrap.
      if((file_head.Data_len + n_offset)>by_file_data.Length)
      {
        throw new Exception("file len error. file_head.Data_len + 32 > by_file_data.Length");
      }

      using (HashAlgorithm md5Obj = MD5.Create())
      {
        // Hashes exactly data_len bytes starting after the header; bytes beyond that are not
        // covered.
        byte[] md5_hash = md5Obj.ComputeHash(by_file_data,n_offset,(int)file_head.Data_len);
        Console.WriteLine("MD5: " + BitConverter.ToString(md5_hash));
        for(int i=0;i<16;i++)
        {
          if(file_head.MD5[i]!=md5_hash[i])
            throw new Exception("file md5 error.");
        }
      }

      {
        firmware_file_body file_body = firmware_file_body.load_bytes(by_file_data,n_offset,by_file_data.Length-n_offset);

        firmware_file fw_file =new firmware_file();
        fw_file.file_head = file_head;
        fw_file.file_body = file_body;
        fw_file.by_src_data = new byte[by_file_data.Length];
        System.Buffer.BlockCopy(by_file_data, 0, fw_file.by_src_data, 0, by_file_data.Length);

        return fw_file;
      }
    }


    /// <summary>
    /// Returns null for an empty file and for any exception, such as a missing file or a failed
    /// check, after printing it.
    /// </summary>
    public static firmware_file load_file(string str_file)
    {
      byte[] by_tmp;
      firmware_file ff_file = null;
      System.IO.FileStream fs = null;
      try{
        fs = new System.IO.FileStream(str_file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        if (fs.Length > 0)
        {
          by_tmp = new byte[fs.Length];
          fs.Read(by_tmp, 0, by_tmp.Length);
          fs.Close();
            
          ff_file =  parser_bytes(by_tmp);
        }else{
        fs.Close();
        }
      }catch(Exception e){
        Console.WriteLine(e.ToString());
                ff_file = null;
      }
      if(fs!=null)
        fs.Close();
      return ff_file;
    }

  }
}
