namespace DebugTool
{
    /// <summary>
    /// Borderless request/log pane embedded in the main window's log splitter. It shows the lines
    /// raised by Commlog.LogReqStr, the way FormRxData shows received data.
    /// </summary>
    public class FormReqData : FormRxData
    {
        public FormReqData() : base(false)
        {
            // Commlog's thread raises LogReqStr without a null check, so the pane subscribes as it
            // is created, before Form1_Load calls Commlog.run().
            Commlog.LogReqStr += new Delegate_LogReqStr(onLogAdd);
        }
    }
}
