/*
 * Saves serial-port settings and a table of up to 256 user commands in the executable's
 * appSettings section, and reads them back. To write, it opens the exe configuration, stages each
 * key (adding it when absent, otherwise overwriting it), then saves in Modified mode and refreshes
 * the section, so later reads through ConfigurationManager.AppSettings see the new contents. Reads
 * fall back to fixed defaults for missing port keys. Each command slot n from 0 to 255 is three
 * keys: USERCMD_n, USERCMDTYPE_n and USERCMDPROTO_n.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Configuration;
using System.Collections.Specialized;

namespace DebugTool
{ 
    class ConfigSetHelper
    {
        /// <summary>
        /// Loading and saving look keys up by these exact strings, so changing one makes values
        /// already in a config file read as missing.
        /// </summary>
        const string KEY_PORT_PORT_NAME = "PORTNAME";
        const string KEY_PORT_BAUD_NAME = "PORTBUAD";
        const string KEY_PORT_PARI_NAME = "PORTPARITY";
        const string KEY_PORT_STOPBIT_NAME = "PORTSBT";
        const string KEY_PORT_DATABIT_NAME = "PORTDBT";
        /// <summary>
        /// On load, any type text other than HEX counts as string, and any protocol other than
        /// CROWN, including a missing key, counts as raw.
        /// </summary>
        const string VALUE_CMD_USER_STR_TYPE_HEX = "HEX";
        const string VALUE_CMD_USER_STR_TYPE_STR = "STR";
        const string VALUE_CMD_USER_PROTO_TYPE_CROWN = "CROWN";
        const string VALUE_CMD_USER_PROTO_TYPE_RAW = "RAW";

        private static void ReadSetting(string key)
        {
            try
            {
                var result = ConfigurationManager.AppSettings[key] ?? "Not Found";
                Console.WriteLine(result);
            }
            catch (ConfigurationErrorsException)
            {
                Console.WriteLine("Error reading app settings");
            }
        }

        /// <summary>
        /// Stages a key on the given config object; SaveAppSetting writes it to the file.
        /// </summary>
        private static void UpdateAppSettings(Configuration configFile, string key, string value)
        {
            try
            {
                var settings = configFile.AppSettings.Settings;
                // The indexer returns null for an absent key, so the key must be added; setting
                // Value on that null entry would throw.
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
               
            }
            catch (ConfigurationErrorsException)
            {
                Console.WriteLine("Error writing app settings");
            }
        }

        /// <summary>
        /// Same add-or-overwrite rule as UpdateAppSettings, but with no catch, so errors reach the
        /// per-slot try block in SaveUserCmd.
        /// </summary>
        private static void UpdateKeyValue(ref KeyValueConfigurationCollection config,string key,string value)
        {
            if (config[key] == null)
            {
                config.Add(key, value);
            }
            else
            {
                config[key].Value = value;
            }
         
        }

        /// <summary>
        /// Saves the changes staged on the given config object.
        /// </summary>
        private  static void SaveAppSetting(Configuration configFile)
        {
            // RefreshSection drops the cached section so the next ConfigurationManager.AppSettings
            // read reloads from disk; without it, reads keep returning the old values.
            try
            {
                //设置保存到配置文件Debugtool.exe.Config中
                configFile.Save(ConfigurationSaveMode.Modified);
                //重新加载新的配置文件
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
                Console.WriteLine("Error writing app settings");
            }
        }

        /// <summary>
        /// 保存最近复位的端口配置
        /// </summary>
        public static void SetPortConfig(string name,int baud,int stopbit,int databit,int par)
        {
          // All five values are staged on this one Configuration object and nothing reaches disk
          // until SaveAppSetting runs after them. Stop bits and parity are stored as the integers
          // given, and LoadPortConfig casts them back to the StopBits and Parity enums.
          var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
          UpdateAppSettings(configFile, KEY_PORT_PORT_NAME, name);
          UpdateAppSettings(configFile, KEY_PORT_BAUD_NAME, baud.ToString());
          UpdateAppSettings(configFile, KEY_PORT_STOPBIT_NAME, stopbit.ToString());
          UpdateAppSettings(configFile, KEY_PORT_DATABIT_NAME, databit.ToString());
          UpdateAppSettings(configFile, KEY_PORT_PARI_NAME, par.ToString());
          SaveAppSetting(configFile);
        }

        /// <summary>
        /// 加载不固定数量的配置：遵循下标的方式
        /// </summary>
        public static List<CmdUserItem> LoadUserCmd()
        {
            List<CmdUserItem> items = new List<CmdUserItem>();
            CmdUserItem item;
            NameValueCollection appSettings = ConfigurationManager.AppSettings;

            string cmdkey;
            string cmdtypekey;
            string cmdprototypekey;
            string cmdvalue;
            string cmdtype;
            string cmdproto;
            // Every slot is checked instead of stopping at the first gap, and the list is
            // compacted: a command in slot 5 after empty slots 0 to 4 comes back at list position
            // 0.
            for (int nindex = 0; nindex < 256; nindex++)
            {
                try
                {
                    cmdkey = string.Format("USERCMD_{0}", nindex); 
                    cmdtypekey = string.Format("USERCMDTYPE_{0}", nindex);
                    cmdprototypekey = string.Format("USERCMDPROTO_{0}", nindex);
                    cmdvalue = appSettings[cmdkey];
                    cmdtype = appSettings[cmdtypekey];
                    cmdproto = appSettings[cmdprototypekey];
                    // A slot needs a non-empty command and a present type key; the protocol key
                    // may be absent. Slots blanked by SaveUserCmd hold empty strings and are
                    // dropped here.
                    if (cmdvalue != null && cmdtype != null && "" != cmdvalue)
                    {
                        item = new CmdUserItem();
                        if (VALUE_CMD_USER_STR_TYPE_HEX == cmdtype)
                        {
                            item.eCmdStrType = CmdUserStrType.E_CMD_STR_TYPE_HEX;
                        }
                        else
                        {
                            item.eCmdStrType = CmdUserStrType.E_CMD_STR_TYPE_STRING;
                        }
                        if (VALUE_CMD_USER_PROTO_TYPE_CROWN == cmdproto)
                        {
                            item.eCmdProtoType = CmdUserProtoType.E_CMD_PROTO_CROWN;
                        }
                        else
                        {
                            item.eCmdProtoType = CmdUserProtoType.E_CMD_PROTO_RAW;
                        }
                        item.strCmd = cmdvalue;
                        items.Add(item);
                    }
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                }
            }
            return items;
        }


        public static void SaveUserCmd(List<CmdUserItem> itemList)
        {
            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            ///保存用户的配置管理》固定256个
            string cmdkey;
            string cmdtypekey;
            string cmdprototypekey;
            string cmdvalue;
            string cmdtype;
            string cmdproto;
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            KeyValueConfigurationCollection settings = config.AppSettings.Settings;
            // All 256 slots are written: for a 3-item list, slots 0 to 2 get values and slots 3 to
            // 255 become empty strings, clearing commands left from a longer list. Items past
            // index 255 are not saved.
            for (int nindex = 0; nindex < 256; nindex++)
            {
                try
                {
                    cmdkey = string.Format("USERCMD_{0}", nindex);
                    cmdtypekey = string.Format("USERCMDTYPE_{0}", nindex);
                    cmdprototypekey = string.Format("USERCMDPROTO_{0}", nindex);
                    if (nindex < itemList.Count) {
                        cmdvalue = itemList[nindex].strCmd;
                        if (itemList[nindex].eCmdStrType == CmdUserStrType.E_CMD_STR_TYPE_HEX) {
                            cmdtype = VALUE_CMD_USER_STR_TYPE_HEX;
                        }else {
                           cmdtype = VALUE_CMD_USER_STR_TYPE_STR;
                        }
                        if (itemList[nindex].eCmdProtoType == CmdUserProtoType.E_CMD_PROTO_CROWN){
                            cmdproto = VALUE_CMD_USER_PROTO_TYPE_CROWN;
                        }else{
                            cmdproto = VALUE_CMD_USER_PROTO_TYPE_RAW;
                        }
                    }
                    else {
                        cmdvalue = "";
                        cmdtype = "";
                        cmdproto = "";
                    }
                    // A failure in one slot is printed and the loop goes on to the next slot.
                    UpdateKeyValue(ref settings, cmdkey, cmdvalue);
                    UpdateKeyValue(ref settings, cmdtypekey, cmdtype);
                    UpdateKeyValue(ref settings, cmdprototypekey, cmdproto);
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                }
            }
            // Saving once after the loop and refreshing lets a following LoadUserCmd read the new
            // values.
            try
            {
                //设置保存到配置文件Debugtool.exe.Config中
                config.Save(ConfigurationSaveMode.Modified);
                //重新加载新的配置文件
                ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
            }
            catch (Exception e)
            {
                Console.Write(e.Message);
            }
        }

        /// <summary>
        /// Returns a new, unopened SerialPort. Missing baud, stop bits and parity keys give 115200,
        /// One and None; a missing port name keeps the SerialPort default.
        /// </summary>
        public static SerialPort LoadPortConfig()
        {
            SerialPort port = new SerialPort();
            try
            {
                NameValueCollection appSettings = ConfigurationManager.AppSettings;
                String result = appSettings[KEY_PORT_PORT_NAME];
                if (result != null)
                {
                    port.PortName = result;
                }
                result = appSettings[KEY_PORT_BAUD_NAME];
                if (result != null)
                {
                    // Convert.ToInt32 throws FormatException on non-numeric text, and the
                    // SerialPort setters reject out-of-range values; the catch below handles
                    // neither, so those exceptions reach the caller.
                    port.BaudRate = Convert.ToInt32(result);
                }
                else
                {
                    port.BaudRate = 115200;
                }

                result = appSettings[KEY_PORT_STOPBIT_NAME];
                if (result != null)
                {
                    port.StopBits = (StopBits)Convert.ToInt32(result);
                }
                else
                {
                    port.StopBits = StopBits.One;
                }

                result = appSettings[KEY_PORT_DATABIT_NAME];
                if (result != null)
                {
                    port.DataBits = Convert.ToInt32(result);
                }
                else
                {
                    port.Parity = Parity.None;
                }

                result = appSettings[KEY_PORT_PARI_NAME];
                if (result != null)
                {
                    port.Parity = (Parity)Convert.ToInt32(result);
                }
                else
                {
                    port.Parity = Parity.None;
                }
            }
            catch (ConfigurationErrorsException)
            {
                // The port is returned with whatever settings were applied before the error.
                Console.WriteLine("Error reading app settings");
            }
            return port;
        }

    }
}
