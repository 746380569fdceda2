/*
 * Raises the static newLogEvent with each message; with no subscribers the message is dropped.
 */
namespace UiLog
{
    public class UiLogHandler
    {
        public static event NewLogReceived newLogEvent;
        public static void OnNewLogEvent(string msg)
        {
            if (newLogEvent != null)
            {
                newLogEvent(msg);
            }
        }
    }
}
