// upgrade_tool's jobs: the pkg check and the three upgrades, with the device stand-in on dev43.
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using crown_protocol;
using DeviceStub;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using upgrade_tool;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test gets its own temporary folder, which Dispose deletes with everything in it.
    /// </summary>
    public class PkgTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "tests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 3000 bytes of i * 31 + 1, cast to byte, so the values wrap at 256.
        /// </summary>
        readonly byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)(i * 31 + 1)).ToArray();

        public PkgTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes the bytes as a pkg file and loads it; the refusal tests below expect null here.
        /// </summary>
        firmware_file Load(byte[] pkg)
        {
            string path = Path.Combine(dir, "fw.pkg");
            File.WriteAllBytes(path, pkg);
            return firmware_file.load_file(path);
        }

        [Fact]
        public void Good_pkg_loads_with_notes_and_project_code()
        {
            byte[] pkg = Pkg.Make(data, "x1500 main", "DEMO01");
            firmware_file fw = Load(pkg);
            Assert.Equal("x1500 main", fw.FILE_BODY.STR_notes);
            Assert.Equal("DEMO01", fw.FILE_BODY.PROJECT_code);
            // SRC_BYTES holds the whole file, header included.
            Assert.Equal(pkg, fw.SRC_BYTES);
        }

        [Theory]
        [InlineData("short")]   // less than the 32-byte header
        [InlineData("cut")]     // shorter than the header's body length
        [InlineData("md5")]     // a data byte changed
        [InlineData("crc")]     // a data byte changed and the header's MD5 made to match
        public void Bad_pkg_is_refused(string fault)
        {
            byte[] pkg = Pkg.Make(data, "notes", "DEMO01");
            if (fault == "md5" || fault == "crc")
            {
                // the body starts at 32, its data at 224 into the body
                pkg[32 + 224 + 100] ^= 0x40;
            }
            if (fault == "crc")
            {
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    // The MD5 of everything after the 32-byte header is written into header bytes
                    // 16 to 31, so this pkg passes the header's MD5 and has to be refused by
                    // another check.
                    md5.ComputeHash(pkg, 32, pkg.Length - 32).CopyTo(pkg, 16);
                }
            }
            // 31 is one byte short of the 32-byte header, and "cut" drops only the last byte.
            int len = fault == "short" ? 31 : fault == "cut" ? pkg.Length - 1 : pkg.Length;
            Assert.Null(Load(pkg.Take(len).ToArray()));
        }
    }

    /// <summary>
    /// Each test starts the upgrade thread as the start button does (pkg, port name, quit handler,
    /// start) against the device stand-in, and waits for thread_quit_event.
    /// </summary>
    public class UpgradeTests : IDisposable
    {
        /// <summary>
        /// One appender is shared by all instances of this class; it is set up once by the static
        /// constructor and cleared by each instance's constructor.
        /// </summary>
        static readonly MemoryAppender log = new MemoryAppender();
        /// <summary>
        /// line.Com is the port name the upgrade thread opens, line.Dev the end the Device is
        /// started on, and line.Dir the folder for the pkg and the kept image.
        /// </summary>
        readonly Line line = new Line(43);
        /// <summary>
        /// Set from thread_quit_event, so the tests can wait for the end of the upgrade thread.
        /// </summary>
        readonly ManualResetEvent quit = new ManualResetEvent(false);
        /// <summary>
        /// The file in which the Device keeps the image it receives; after a failed or stopped
        /// upgrade it must not exist.
        /// </summary>
        readonly string kept;
        /// <summary>
        /// Written by the quit handler before it sets quit, and read only after quit.WaitOne
        /// returns.
        /// </summary>
        upgrade_result_t result;
        Device device;

        static UpgradeTests()
        {
            log4net.Config.BasicConfigurator.Configure(log);
        }

        public UpgradeTests()
        {
            log.Clear();
            kept = Path.Combine(line.Dir, "device_image.bin");
        }

        public void Dispose()
        {
            // The logging test never starts a device.
            if (device != null)
            {
                device.Stop();
            }
            line.Dispose();
        }

        void StartDevice(string dialect, bool boot, string project_code)
        {
            DeviceOptions opt = new DeviceOptions();
            opt.Dialect = dialect;
            opt.StartInBoot = boot;
            opt.ProjectCode = project_code;
            opt.ImageFile = kept;
            device = new Device(opt);
            device.Start(line.Dev);
        }

        byte[] StartUpgrade(UpgradeThreadBase thread, string notes, int size)
        {
            // Data bytes of i * 7 + i / 251, cast to byte, ending in 0x55.
            byte[] data = Enumerable.Range(0, size).Select(i => (byte)(i * 7 + i / 251)).ToArray();
            data[size - 1] = 0x55;
            string path = Path.Combine(line.Dir, "fw.pkg");
            File.WriteAllBytes(path, Pkg.Make(data, notes, "DEMO01"));
            thread.FW_file = firmware_file.load_file(path);
            thread.PORT_name = line.Com;
            // The handler is added before start so that an upgrade which ends at once is not
            // missed.
            thread.thread_quit_event += (sender, e) => { result = e.e_result; quit.Set(); };
            thread.start();
            // The whole pkg, which is what the Device should keep after a good upgrade.
            return thread.FW_file.SRC_BYTES;
        }

        bool Logged(string text)
        {
            // Matches on the start of each logged message, so a message only has to begin with the
            // text.
            return log.GetEvents().Any(e => e.RenderedMessage.StartsWith(text));
        }

        [Theory]
        [InlineData("generic")]
        [InlineData("v133")]
        [InlineData("x1500")]
        public void Upgrade_from_app_mode_ends_ok_and_the_device_keeps_the_pkg(string dialect)
        {
            // The Device starts in app mode with a project code that matches the pkg's "DEMO01".
            StartDevice(dialect, false, "DEMO01");
            UpgradeThreadBase thread;
            if (dialect == "v133")
            {
                thread = new UpgradeThreadV133();
            }
            else if (dialect == "x1500")
            {
                thread = new UpgradeThreadX1500();
            }
            else
            {
                thread = new UpgradeThread();
            }
            byte[] pkg = StartUpgrade(thread, dialect + " main", 5000);
            Assert.True(quit.WaitOne(60000), "upgrade did not end");
            Assert.Equal(upgrade_result_t.result_ok, result);
            // The Device has kept every byte of the pkg file, header included.
            Assert.Equal(pkg, File.ReadAllBytes(kept));
            Assert.True(Logged("upgrade result::::success"));
        }

        [Fact]
        public void Warnings_and_errors_are_written_under_a_warn_threshold()
        {
            Logger root = ((Hierarchy)log4net.LogManager.GetRepository()).Root;
            Level old = root.Level;
            // The root logger is set to Warn for this test only, and the finally block restores
            // its level so the other tests still get their info lines.
            root.Level = Level.Warn;
            try
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "info line");
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "error line");
            }
            finally
            {
                root.Level = old;
            }
            // The info line is filtered out by the threshold, and the error line is still written.
            Assert.False(Logged("info line"));
            Assert.True(Logged("error line"));
        }

        [Fact]
        public void Project_code_mismatch_reboots_the_device_and_fails()
        {
            // The Device starts in boot mode with "OTHER1", while the pkg carries "DEMO01".
            StartDevice("generic", true, "OTHER1");
            StartUpgrade(new UpgradeThread(), "main", 5000);
            Assert.True(quit.WaitOne(60000), "upgrade did not end");
            Assert.Equal(upgrade_result_t.result_error, result);
            Assert.True(Logged("*********pkg file can not use in this device"));
            // The Device has left boot mode, and it kept no image.
            Assert.False(device.BootMode);
            Assert.False(File.Exists(kept));
        }

        [Fact]
        public void Stop_during_the_transfer_ends_without_success()
        {
            StartDevice("generic", true, "DEMO01");
            UpgradeThread thread = new UpgradeThread();
            // 300 KB keeps the transfer running long enough for it to be stopped partway through.
            StartUpgrade(thread, "main", 300 * 1024);
            Wait.Until(() => Logged("send data start"), 30000, "transfer start");
            thread.stop();
            Assert.True(quit.WaitOne(10000), "upgrade did not end");
            // Any result other than result_ok passes.
            Assert.NotEqual(upgrade_result_t.result_ok, result);
            Assert.False(File.Exists(kept));
        }
    }

    /// <summary>
    /// Both frame readers of crown_protocol.protocol on COM44, with the test as the device on dev44.
    /// A length field of FF FF is followed by two more length bytes.
    /// </summary>
    public class CrownFrameTests : IDisposable
    {
        readonly Line line = new Line(44);
        readonly SerialPort port;
        readonly SerialPort peer;

        public CrownFrameTests()
        {
            // The port that protocol reads and writes; peer below plays the device.
            port = new SerialPort(line.Com, 115200);
            port.Open();
            peer = line.OpenPeer();
            // A write that cannot finish throws after 5 s instead of blocking the test.
            peer.WriteTimeout = 5000;
        }

        public void Dispose()
        {
            port.Close();
            peer.Close();
            line.Dispose();
        }

        /// <summary>Waits for the command frame, then answers ACK and the given frames.</summary>
        void Answer(string cmd, params byte[][] frames)
        {
            // A command frame adds six bytes to the command text: STX, two length bytes, two sum
            // bytes and ETX (2 + 6 = 8 bytes in the packet test).
            Wait.Read(peer, cmd.Length + 6, 5000);
            peer.Write(new byte[] { protocol_crown.PROTOCOL_CROWN_ACK }, 0, 1);
            foreach (byte[] frame in frames)
            {
                peer.Write(frame, 0, frame.Length);
            }
        }

        static byte[] LongFrame(string text)
        {
            // 0x1FFFF bytes is too long for a two-byte length, so the frame needs the long length
            // form.
            byte[] payload = Encoding.ASCII.GetBytes(text.PadRight(0x1FFFF, 'A'));
            int sum = protocol_crown.calculate_checksum(payload, payload.Length);
            // The sum goes low byte first and is cut to two bytes, then ETX follows.
            return new byte[] { 0x02, 0xFF, 0xFF, 0x01, 0x00 }.Concat(payload).Concat(new byte[] { (byte)sum, (byte)(sum >> 8), 0x03 }).ToArray();
        }

        [Fact]
        public void Long_length_form_is_read_by_both_readers()
        {
            // The reader blocks until it gets a reply, so it runs on a task while the test answers
            // it.
            Task<bool> boot = Task.Run(() => new protocol(port).EnterBootMode());
            Answer(protocol_cmd.str_cmd_enter_boot, LongFrame(protocol_cmd.str_cmd_enter_boot));
            Assert.True(boot.Result);

            Task<string> sn = Task.Run(() => new protocol(port).ProductSN_Read());
            // After the long frame the peer also sends a frame carrying the command text, and the
            // call returns the long frame's payload.
            Answer(protocol_cmd.str_cmd_product_sn_read, LongFrame("SN"), protocol_crown.packet_cmd(protocol_cmd.str_cmd_product_sn_read));
            // All 0x1FFFF payload bytes come back intact.
            Assert.Equal("SN".PadRight(0x1FFFF, 'A'), sn.Result);
        }
    }
}
