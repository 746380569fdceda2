/*
 * Holds the command strings sent to the device and turns two kinds of response text into data:
 * product information lines into a ProtocolData_ProductInfo, and a hex list after config: into
 * bytes. protocol.cs frames these strings with protocol_crown.packet_cmd and passes the decoded
 * response text back here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace crown_protocol
{
  /// <summary>
  /// One field per labelled line of the product-info response; serialNumberDef and deviceId stay
  /// null when their lines are missing, while the parser starts the other fields as empty strings.
  /// </summary>
  public class ProtocolData_ProductInfo
  {
    /*
    Product Ver:CN31-V1.1.5.1;
    CodeSet Ver:CN31E-1.1.0.0;
    Decoder Ver:1.0.0.0;
    Camera: GC031A-IR;
    Serial Number:;
    Serial Number(default):;
    DeviceId:25FFD4051850534D626C1845;
    Manufacturing Date:2019-08-06;
    */
    public string productVer;
    public string codesetVer;
    public string decoderVer;
    public string cameraModel;
    public string serialNumber;
    public string serialNumberDef;
    public string deviceId;
    public string manufacturingDate;
  }
  class protocol_cmd
  {
    
    /// <summary>
    /// Same literal ReadProductInfo sends; ParserCmd_ProductInfo rejects any response text that
    /// does not contain it.
    /// </summary>
    public const string str_cmd_get_product_info = "$>:TMDEF02.<$";
    
    public const string str_cmd_enter_test_mode = "^TESTF02.";
    public const string str_cmd_decode_by_cmd = "SW00000";
    
    public const string str_cmd_read_default_config = "^TESTF03.";
    public const string str_cmd_write_default_config = "^TESTF04.";
    
    
    
    public const string  str_cmd_test_flag_read = "^TESTF05.";
    public const string  str_cmd_test_flag_write = "^TESTF06.";
    
    public const string str_cmd_product_sn_read = "^TESTF07.";
    public const string str_cmd_product_sn_write = "^TESTF08.";

    public const string str_cmd_log_lvl_1 = "$>:LGLEVL1.<$";
    public const string str_cmd_log_lvl_2 = "$>:LGLEVL2.<$";
    public const string str_cmd_log_lvl_3 = "$>:LGLEVL3.<$";
    public const string str_cmd_log_lvl_4 = "$>:LGLEVL4.<$";
    public const string str_cmd_log_lvl_off = "$>:LGLEVLF.<$";
    
    public const string str_cmd_open_config = "$>:S01010F.<$";
    public const string str_cmd_close_config = "$>:S01010F.<$";
    public const string str_cmd_reset_to_default = "$>:S010186.<$";
    
    public const string str_cmd_enter_boot = "DL00001";
    
    public static byte[] get_cmd_byte(string cmd_str)
    {
      return Encoding.ASCII.GetBytes(cmd_str);
    }
    
    /// <summary>
    /// Splits on a semicolon followed by CRLF and, for each piece, takes everything after the first
    /// label found in it, testing labels in the order below; a repeated label keeps its last value.
    /// Example: a piece "Decoder Ver:2.0" sets decoderVer to "2.0". A last piece not followed by
    /// the separator keeps any trailing characters.
    /// </summary>
    public static ProtocolData_ProductInfo ParserCmd_ProductInfo(string strCmd)
    {
        ProtocolData_ProductInfo pdif = new ProtocolData_ProductInfo();
        string[] result = System.Text.RegularExpressions.Regex.Split(strCmd, ";\r\n");
        pdif.productVer = "";
        pdif.codesetVer = "";
        pdif.decoderVer = "";
        pdif.cameraModel = "";
        pdif.serialNumber = "";
        pdif.manufacturingDate = "";


        //check header
        if(strCmd.IndexOf(str_cmd_get_product_info)<0)
        {
          return null;
        }

        foreach (string line in result)
        {
            int index;
            if ((index = line.IndexOf("Product Ver:", 0)) >= 0)
            {
                index += "Product Ver:".Length;
                pdif.productVer = line.Substring(index, line.Length - index);
            }
            else if ((index = line.IndexOf("CodeSet Ver:", 0)) >= 0)
            {
                index += "CodeSet Ver:".Length;
                pdif.codesetVer = line.Substring(index, line.Length - index);
            }
            else if ((index = line.IndexOf("Decoder Ver:", 0)) >= 0)
            {
                index += "Decoder Ver:".Length;
                pdif.decoderVer = line.Substring(index, line.Length - index);
            }
            else if ((index = line.IndexOf("Camera: G", 0)) >= 0)
            {
                index += "Camera: ".Length;
                pdif.cameraModel = line.Substring(index, line.Length - index);
            }
            else if ((index = line.IndexOf("Serial Number:", 0)) >= 0)
            {
                index += "Serial Number:".Length;
                pdif.serialNumber = line.Substring(index, line.Length - index);
            }
            else if ((index = line.IndexOf("Serial Number(default):", 0)) >= 0)
            {
                index += "Serial Number(default):".Length;
                pdif.serialNumberDef = line.Substring(index, line.Length - index);
            }
            else if ((index = line.IndexOf("DeviceId:", 0)) >= 0)
            {
                index += "DeviceId:".Length;
                pdif.deviceId = line.Substring(index, line.Length - index);
            }
            else if ((index = line.IndexOf("Manufacturing Date:", 0)) >= 0)
            {
                index += "Manufacturing Date:".Length;
                pdif.manufacturingDate = line.Substring(index, line.Length - index);
            }
        }
        return pdif;
    }
    
    /// <summary>
    /// Takes the text after the first config: and parses each comma-separated token as one hex
    /// byte, skipping empty tokens such as one after a trailing comma. Example: "config:0B,1F,"
    /// gives {0x0B, 0x1F}. Returns null without the marker; a token that is not hex or exceeds FF
    /// makes Convert.ToByte throw.
    /// </summary>
    public static byte[] ParserCmd_Config(string strConfig)
    {
      
      System.Collections.Generic.List <byte>listByte;
      int index;
      Console.WriteLine("config str len="+strConfig.Length);
      
      index = strConfig.IndexOf("config:");
      if(index>=0)
        strConfig = strConfig.Substring(index+"config:".Length,strConfig.Length-(index+"config:".Length));
      else
        return null;
      
      string[] result = System.Text.RegularExpressions.Regex.Split(strConfig, ",");
      
      listByte = new System.Collections.Generic.List<byte>();
      index = 0;
      foreach (string line in result)
      {
        Console.WriteLine("str="+line);
        if(line!=null &&line.Length>0)
        {
          listByte.Add(System.Convert.ToByte(line,16));
        } 
      }
      return listByte.ToArray();
    }
  }
}
