/*
 * Runs a Windows Forms application. It attaches handlers for UI-thread exceptions and for
 * unhandled AppDomain exceptions, turns on visual styles, configures logging, and then runs the
 * main form until it closes. UI-thread exceptions are sent to LogHelper, while other unhandled
 * exceptions are printed to the console.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace upgrade_tool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Global Exception Handler
            AppDomain currentDomain = AppDomain.CurrentDomain;

            // The handlers are attached before Application.Run, so exceptions raised from the
            // form's message loop reach them.
            Application.ThreadException +=
                new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

            currentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(Application_UnhandledException);

            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            // Logging is configured before the form is created, so Application_ThreadException can
            // write to the log as soon as the form is running.
            LogHelper.SetConfig();

            Application.Run(new upgrade_tool_main());
                        

        }

        /// <summary>
        /// The exception is logged, and the application keeps running.
        /// </summary>
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {          
            Exception error = e.Exception;
            LogHelper.WriteLog("UI thread exception", error);
        }

        static void Application_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject != null)
            {
                Exception error = (Exception)e.ExceptionObject;

                // A line of 53 dots separates each error from earlier console output before the
                // message and stack trace are printed.
                Console.WriteLine(@"".PadRight(53, '.'));
                Console.WriteLine(error.Message);
                Console.WriteLine(error.StackTrace);
            }

        }
    }
}
