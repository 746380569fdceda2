/*
 * Defines how a user command string is read (plain text or hex) and how it is sent.
 */
namespace DebugTool
{
    public enum CmdUserStrType: int
    {
        E_CMD_STR_TYPE_STRING = 0,
        E_CMD_STR_TYPE_HEX = 1,
    }

    /// <summary>
    /// 用户常用命令发送模式
    /// 0 源字符串透传；1 加帧尾包含校验； 
    /// </summary>
    public enum CmdUserProtoType: int
    {
        E_CMD_PROTO_RAW = 0,
        E_CMD_PROTO_CROWN = 1,
    }

    

}
