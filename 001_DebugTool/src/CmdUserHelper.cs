/*
 * Builds a one-line label for a stored user command: it tags the text as HEX or STR and the
 * framing as CROW or RAW, then appends the command text.
 */
namespace DebugTool
{
    public class CmdUserItem
    {
          public CmdUserStrType eCmdStrType;
          public CmdUserProtoType eCmdProtoType;
          public string strCmd;
    }

    class CmdUserHelper
    {
        public static string GetFormatShow(CmdUserItem useritem)
        {
            string strFormat;

            if (useritem.eCmdStrType == CmdUserStrType.E_CMD_STR_TYPE_HEX)
            {
                strFormat = "[HEX,";
            }
            else
            {
                strFormat = "[STR,";
            }

            if (useritem.eCmdProtoType == CmdUserProtoType.E_CMD_PROTO_CROWN)
            {
                strFormat += "CROW] Data:";
            }
            else
            {
                // The leading space keeps both framing tags four characters wide, so labels read
                // "[HEX,CROW] Data:..." or "[STR, RAW] Data:...".
                strFormat += " RAW] Data:";
            }
            strFormat += useritem.strCmd;
            return strFormat;
        }
    }
}
