/*
 * Declares the callback signatures used as event types for logging, received data, status text and
 * image delivery.
 */
namespace DebugTool
{
    public delegate void Delegate_LogReqStr(string strlog);
    public delegate void Delegate_LogRxData(byte[] by_data, int nlen);
    public delegate void Delegate_LogRxState(string strlog);
    public delegate void Delegate_LogStrAdd(string strlog);
    public delegate void Delegate_NewImgGet(Imageitems img_item, bool b_import);
    public delegate void Delegate_ThreadQuit(int n);
}
