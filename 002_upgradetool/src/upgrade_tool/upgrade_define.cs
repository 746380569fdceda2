/*
 * Declares the upgrade thread's quit-event delegate and the upgrade result codes.
 */
namespace upgrade_tool
{
    public delegate void UpgradeQuitEventHandler(object sender, ThreadQuitEventArgs e);

    public enum upgrade_result_t
    {
        result_ok = 0,
        result_cancel,
        result_error
    }
}
