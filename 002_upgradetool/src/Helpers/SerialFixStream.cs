using System;
using System.IO;
using System.IO.Ports;

namespace Helpers
{
    /// <summary>
    /// Opens and closes a serial port so that a USB device pulled out while the port is open
    /// cannot bring the program down: the port's stream is kept out of the finalizer, and closing
    /// ignores the errors of a port already closed or of a device that went away.
    /// </summary>
    class SerialFixStream
    {
        /// <summary>
        /// Opens the port and hands back its BaseStream.
        /// </summary>
        public static void OpenFix(SerialPort port, ref Stream stream)
        {
            port.Open();
            stream = port.BaseStream;
            GC.SuppressFinalize(stream);
        }

        /// <summary>
        /// Closes the stream and then the port; afterwards the port can be opened again.
        /// </summary>
        public static void DisposeFix(SerialPort port, Stream stream)
        {
            try
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            try
            {
                if (port != null && port.IsOpen)
                {
                    port.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
