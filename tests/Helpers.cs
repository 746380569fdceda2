// Test helpers: a serial line in a temporary working folder, bounded waits, and the start of
// DebugTool's static log hub.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using DebugTool;

namespace Tests
{
    /// <summary>
    /// A temporary working folder with COM&lt;n&gt; and dev&lt;n&gt;, the two ends of a socat pty pair.
    /// The folder is the current directory until Dispose, since Mono opens "COM&lt;n&gt;" there and
    /// the WMI stand-in lists the COM entries found there.
    /// </summary>
    sealed class Line : IDisposable
    {
        readonly Process socat;
        readonly string old_dir;
        public readonly string Dir;
        public readonly string Com;
        public readonly string Dev;

        public Line(int n)
        {
            old_dir = Environment.CurrentDirectory;
            Dir = Path.Combine(Path.GetTempPath(), "tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Com = "COM" + n;
            Dev = Path.Combine(Dir, "dev" + n);
            ProcessStartInfo psi = new ProcessStartInfo("socat", string.Format("pty,link={0},raw,echo=0 pty,link=dev{1},raw,echo=0", Com, n));
            psi.WorkingDirectory = Dir;
            psi.UseShellExecute = false;
            socat = Process.Start(psi);
            try
            {
                Wait.Until(() => File.Exists(Path.Combine(Dir, Com)) && File.Exists(Dev), 5000, "socat links");
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
            Environment.CurrentDirectory = Dir;
        }

        /// <summary>The far end as a serial port, for tests that play the device themselves.</summary>
        public SerialPort OpenPeer()
        {
            SerialPort port = new SerialPort(Dev, 115200);
            port.Open();
            return port;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = old_dir;
            try
            {
                socat.Kill();
                socat.WaitForExit(2000);
            }
            catch (Exception)
            {
            }
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (Exception)
            {
            }
        }
    }

    static class Wait
    {
        public static void Until(Func<bool> cond, int ms, string what)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!cond())
            {
                if (sw.ElapsedMilliseconds > ms)
                {
                    throw new TimeoutException("waited " + ms + " ms for " + what);
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>Exactly count bytes from the port within ms.</summary>
        public static byte[] Read(SerialPort port, int count, int ms)
        {
            byte[] buf = new byte[count];
            int got = 0;
            Until(() =>
            {
                if (port.BytesToRead > 0)
                {
                    got += port.Read(buf, got, Math.Min(count - got, port.BytesToRead));
                }
                return got == count;
            }, ms, count + " bytes");
            return buf;
        }
    }

    /// <summary>
    /// Commlog's thread calls LogReqStr and NewImgGet, and CommTask's thread calls threadQuit,
    /// without a null check, as Form1 always subscribes first. The hub is started once, with empty
    /// handlers, before any test queues a line; tests add handlers of their own beside them.
    /// </summary>
    static class DebugHub
    {
        static DebugHub()
        {
            Commlog.LogReqStr += s => { };
            Commlog.NewImgGet += (item, b_import) => { };
            CommTask.threadQuit += n => { };
            Commlog.run();
        }

        public static void Start()
        {
        }
    }
}
