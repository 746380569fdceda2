// DebugTool's jobs, each through the calls its forms make.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DebugTool;
using Xunit;

namespace Tests
{
    public class PortListTests : IDisposable
    {
        readonly Line line = new Line(41);

        public void Dispose()
        {
            line.Dispose();
        }

        [Fact]
        public void DebugTool_lists_the_port_and_parses_its_name()
        {
            // Assert.Single fails if any other COM entry is listed. The entry carries more text
            // after "COM41-", and ParserPortName cuts it back to the bare port name.
            string entry = Assert.Single(DebugTool.SerialPortHelper.MulGetHardwareInfo());
            Assert.StartsWith("COM41-", entry);
            Assert.Equal("COM41", DebugTool.SerialPortHelper.ParserPortName(entry));
        }

        [Fact]
        public void UpgradeTool_lists_the_port()
        {
            // The upgrade tool's helper lists bare port names with no description.
            Assert.Equal(new[] { "COM41" }, Helpers.SerialPortHelper.MulGetHardwareInfo());
        }
    }

    /// <summary>
    /// CommTask on COM42 with the test as the device on dev42. Each test opens the port as the
    /// open button does and stops it in Dispose, waiting for the task's thread to end.
    /// </summary>
    public class CommTaskTests : IDisposable
    {
        readonly Line line = new Line(42);
        /// <summary>
        /// This is the dev42 end, opened before the task starts, so the test can read what the task
        /// writes and send what a device would.
        /// </summary>
        readonly SerialPort peer;
        /// <summary>
        /// These lists are filled on Commlog's thread and read on the test thread, so each one is
        /// only touched under its own lock.
        /// </summary>
        readonly List<string> req_lines = new List<string>();
        readonly List<byte> rx_data = new List<byte>();
        readonly List<Imageitems> images = new List<Imageitems>();
        /// <summary>
        /// This is set when CommTask raises threadQuit; Dispose waits on it before joining the
        /// thread.
        /// </summary>
        readonly ManualResetEvent quit = new ManualResetEvent(false);
        Thread task_thread;

        public CommTaskTests()
        {
            // Starting the hub first puts empty handlers on the events that are raised without a
            // null check, and it starts Commlog's thread once for all tests.
            DebugHub.Start();
            Commlog.LogReqStr += on_req;
            Commlog.LogRxData += on_rx;
            Commlog.NewImgGet += on_img;
            CommTask.threadQuit += on_quit;
            try
            {
                peer = line.OpenPeer();
                // The log line for the opened port shows the worker holds the port, so each test
                // begins only after that line appears.
                new CommTask().run(line.Com, 115200, Parity.None, 8, StopBits.One);
                Wait.Until(() => Req().Contains("Serial port：COM42,115200"), 5000, "Open serial port");
            }
            catch (Exception)
            {
                // Dispose removes the handlers and kills socat before the failure is rethrown,
                // because xUnit does not call Dispose when the constructor throws.
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            // The wait on quit and the Join make sure the worker has ended before its handlers are
            // removed and the pty pair goes away.
            new CommTask().stop();
            quit.WaitOne(5000);
            // task_thread stays null if threadQuit never fired within 5 s, and then no join is
            // tried.
            if (task_thread != null)
            {
                task_thread.Join(5000);
            }
            Commlog.LogReqStr -= on_req;
            Commlog.LogRxData -= on_rx;
            Commlog.NewImgGet -= on_img;
            CommTask.threadQuit -= on_quit;
            if (peer != null)
            {
                peer.Close();
            }
            line.Dispose();
        }

        void on_req(string s)
        {
            lock (req_lines)
            {
                req_lines.Add(s);
            }
        }

        void on_rx(byte[] data, int len)
        {
            lock (rx_data)
            {
                // Only the first len bytes of the buffer hold data.
                rx_data.AddRange(data.Take(len));
            }
        }

        void on_img(Imageitems item, bool b_import)
        {
            lock (images)
            {
                images.Add(item);
            }
        }

        void on_quit(int n)
        {
            // The thread that raises threadQuit is recorded here for the Join in Dispose.
            task_thread = Thread.CurrentThread;
            quit.Set();
        }

        string Req()
        {
            lock (req_lines)
            {
                // All lines are concatenated, so a single Contains call checks the whole log.
                return string.Concat(req_lines);
            }
        }

        string Rx()
        {
            lock (rx_data)
            {
                return Encoding.ASCII.GetString(rx_data.ToArray());
            }
        }

        [Fact]
        public void Send_as_crown_frame_and_as_raw_bytes()
        {
            // The Crown frame of FF 02 is STX, then length 02 00, then the payload, then the sum
            // 0xFF+0x02 = 0x101 as 01 01, then ETX.
            CommTask.add_tx_data(new byte[] { 0xFF, 0x02 }, 10, CommTask.UserDefDataType.E_USER_DATA_PROTO_CROW);
            Assert.Equal(new byte[] { 0x02, 0x02, 0x00, 0xFF, 0x02, 0x01, 0x01, 0x03 }, Wait.Read(peer, 8, 5000));

            // With E_USER_DATA_PROTO_NO the 11 bytes go out exactly as given, with no framing.
            CommTask.add_tx_data(Encoding.ASCII.GetBytes("^_^TM00001."), 10, CommTask.UserDefDataType.E_USER_DATA_PROTO_NO);
            Assert.Equal("^_^TM00001.", Encoding.ASCII.GetString(Wait.Read(peer, 11, 5000)));
        }

        [Fact]
        public void Open_with_new_settings_ends_the_running_worker_first()
        {
            // A second run while a worker is running must end that worker before it returns, so
            // quit is already set here without any wait.
            new CommTask().run(line.Com, 9600, Parity.None, 8, StopBits.One);
            // the old worker has ended, and said so, before run returns
            Assert.True(quit.WaitOne(0));
            // The reset makes Dispose wait for the new worker's own threadQuit.
            quit.Reset();
            Wait.Until(() => Req().Contains("Serial port：COM42,9600"), 5000, "reopened");
        }

        [Fact]
        public void Good_frame_is_shown_and_acked_and_a_wrong_sum_is_not()
        {
            // Two stray bytes come before the frame, and the expected log shows them on their own
            // line ahead of the frame.
            byte[] frame = Encoding.ASCII.GetBytes("hi").Concat(DeviceStub.Device.Frame(Encoding.ASCII.GetBytes("abc"))).ToArray();
            peer.Write(frame, 0, frame.Length);
            Wait.Until(() => Rx().Contains("[frame recv:abc]"), 5000, "frame shown");
            Assert.Contains("hi\r\n[frame recv:abc]\r\n", Rx());
            // The ack is a single 0x05 byte.
            Assert.Equal(new byte[] { 0x05 }, Wait.Read(peer, 1, 5000));

            byte[] bad = DeviceStub.Device.Frame(Encoding.ASCII.GetBytes("bad"));
            // A frame ends with the sum's low byte, then its high byte, then ETX, so this flips
            // the low bit of the sum's low byte.
            bad[bad.Length - 3] ^= 1;
            byte[] good = DeviceStub.Device.Frame(Encoding.ASCII.GetBytes("good"));
            peer.Write(bad, 0, bad.Length);
            peer.Write(good, 0, good.Length);
            Wait.Until(() => Rx().Contains("[frame recv:good]"), 5000, "second frame shown");
            // Both answers, if any, were written before the second frame was shown.
            Assert.Equal(new byte[] { 0x05 }, Wait.Read(peer, 1, 5000));
            // After the good frame's ack, 200 ms with nothing more to read shows that the bad
            // frame got no answer.
            Thread.Sleep(200);
            Assert.Equal(0, peer.BytesToRead);
            Assert.DoesNotContain("[frame recv:bad]", Rx());
        }

        [Fact]
        public void Image_frames_give_bitmaps_and_raw_files()
        {
            // Y, 400 x 300: past 40 KB, so in the long length form and over more than one pass
            byte[] y = new byte[6 + 400 * 300];
            // Byte 0 is 3, and byte 1 stays 0 here but is 1 in the YCbYCr payload. Width and
            // height follow as little-endian 16-bit values.
            y[0] = 3;
            y[2] = 400 & 0xFF;
            y[3] = 400 >> 8;
            y[4] = 300 & 0xFF;
            y[5] = 300 >> 8;
            for (int i = 6; i < y.Length; i++)
            {
                // Payload byte i holds pixel i-6, and the added i/400 term shifts values from row
                // to row, so a wrong row, column or offset would show in the checks.
                y[i] = (byte)(i * 7 + i / 400);
            }
            // YCbYCr, 2 x 1: Y0 Cb Y1 Cr
            byte[] ycc = { 3, 1, 2, 0, 1, 0, 100, 128, 50, 200 };
            // Both frames are written back to back before any image is checked.
            foreach (byte[] payload in new[] { y, ycc })
            {
                byte[] frame = DeviceStub.Device.Frame(payload);
                peer.Write(frame, 0, frame.Length);
            }
            Wait.Until(() => { lock (images) { return images.Count == 2; } }, 20000, "two images");

            // The test takes the images in the order their frames were written.
            Imageitems img = images[0];
            Assert.Equal(new Size(400, 300), img.bm.Size);
            // The samples cover the first pixel, both sides of the first row boundary (399 and
            // 400) and the last pixel; y[6 + i] skips the header.
            foreach (int i in new[] { 0, 399, 400, 12345, 400 * 300 - 1 })
            {
                byte v = y[6 + i];
                Assert.Equal(Color.FromArgb(v, v, v).ToArgb(), img.bm.GetPixel(i % 400, i / 400).ToArgb());
            }
            // The raw file goes into save_datas/<date>_<hour> under the working folder and holds
            // the pixels without the six-byte header.
            string dir = Path.Combine(line.Dir, "save_datas", img.dateTime.ToString("yyyy-MM-dd_HH"));
            Assert.Equal(y.Skip(6), File.ReadAllBytes(Path.Combine(dir, img.title + ".raw")));

            // Full-range YCbCr: R = Y + 1.402 (Cr - 128), G = Y - 0.34414 (Cb - 128) - 0.71414 (Cr - 128), clamped
            img = images[1];
            // Pixel 0 has Y0 100, Cb 128 and Cr 200. R = 100 + 1.402 × 72 = 200.9 and G = 100 −
            // 0.71414 × 72 = 48.6 are expected as 200 and 48, so the fraction is dropped. Cb is
            // 128, so B equals Y.
            Assert.Equal(new Size(2, 1), img.bm.Size);
            Assert.Equal(Color.FromArgb(200, 48, 100).ToArgb(), img.bm.GetPixel(0, 0).ToArgb());
            // The second pixel shares Cb and Cr with the first: R = 150.9 gives 150, G = −1.4
            // clamps to 0, and B is Y1, which is 50.
            Assert.Equal(Color.FromArgb(150, 0, 50).ToArgb(), img.bm.GetPixel(1, 0).ToArgb());
            // file_path is taken as relative to the working folder.
            Assert.True(File.Exists(Path.Combine(line.Dir, img.file_path, img.title + ".raw")));
        }
    }

    /// <summary>
    /// The settings are read as the next start reads them: in a new AppDomain whose config file is
    /// the one the earlier one saved (Mono does not reload AppSettings in the running one).
    /// </summary>
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own config file in a fresh temporary folder, which Dispose deletes.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "tests_" + Guid.NewGuid().ToString("N"));
        readonly string config;

        public ConfigTests()
        {
            Directory.CreateDirectory(dir);
            config = Path.Combine(dir, "DebugTool.exe.config");
            // The file holds an empty configuration element, so the first start finds no saved
            // settings.
            File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n</configuration>\n");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string Start(CrossAppDomainDelegate act)
        {
            AppDomainSetup setup = new AppDomainSetup();
            // The new domain uses the test domain's base directory, so DebugTool's assembly loads
            // there too.
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = config;
            AppDomain domain = AppDomain.CreateDomain("start", null, setup);
            try
            {
                // The callback runs inside the new domain and leaves its answer in that domain's
                // data under "result". The save callbacks leave none, so Start returns null for
                // them.
                domain.DoCallBack(act);
                return (string)domain.GetData("result");
            }
            finally
            {
                // Unloading in finally ends the domain even when the callback throws, so each
                // Start acts as a separate program start.
                AppDomain.Unload(domain);
            }
        }

        static CmdUserItem Item(CmdUserStrType str, CmdUserProtoType proto, string cmd)
        {
            CmdUserItem item = new CmdUserItem();
            item.eCmdStrType = str;
            item.eCmdProtoType = proto;
            item.strCmd = cmd;
            return item;
        }

        static void SavePort()
        {
            // Stop bits, data bits and parity are passed as ints; LoadPort's expected string shows
            // them back as enum names.
            ConfigSetHelper.SetPortConfig("COM5", 9600, (int)StopBits.Two, 7, (int)Parity.Even);
        }

        static void LoadPort()
        {
            SerialPort p = ConfigSetHelper.LoadPortConfig();
            // The joined string is stored in the domain that ran the load, and Start reads it
            // after DoCallBack returns.
            AppDomain.CurrentDomain.SetData("result", string.Join(",", p.PortName, p.BaudRate, p.StopBits, p.DataBits, p.Parity));
        }

        static void SaveThree()
        {
            ConfigSetHelper.SaveUserCmd(new List<CmdUserItem> {
                Item(CmdUserStrType.E_CMD_STR_TYPE_HEX, CmdUserProtoType.E_CMD_PROTO_CROWN, "01 02"),
                Item(CmdUserStrType.E_CMD_STR_TYPE_STRING, CmdUserProtoType.E_CMD_PROTO_RAW, "^_^TM00001."),
                Item(CmdUserStrType.E_CMD_STR_TYPE_STRING, CmdUserProtoType.E_CMD_PROTO_CROWN, "SW00000") });
        }

        static void SaveOne()
        {
            ConfigSetHelper.SaveUserCmd(new List<CmdUserItem> {
                Item(CmdUserStrType.E_CMD_STR_TYPE_HEX, CmdUserProtoType.E_CMD_PROTO_RAW, "0A") });
        }

        static void LoadCmds()
        {
            AppDomain.CurrentDomain.SetData("result", string.Join("|", ConfigSetHelper.LoadUserCmd().Select(CmdUserHelper.GetFormatShow)));
        }

        [Fact]
        public void Port_settings_are_loaded_at_the_next_start()
        {
            Start(SavePort);
            Assert.Equal("COM5,9600,Two,7,Even", Start(LoadPort));
        }

        [Fact]
        public void Command_list_round_trips_and_a_shorter_list_leaves_no_old_items()
        {
            Start(SaveThree);
            Assert.Equal("[HEX,CROW] Data:01 02|[STR, RAW] Data:^_^TM00001.|[STR,CROW] Data:SW00000", Start(LoadCmds));
            // Saving one item after three must leave only that one item, so anything left over
            // from the longer list would fail the check that follows.
            Start(SaveOne);
            Assert.Equal("[HEX, RAW] Data:0A", Start(LoadCmds));
        }
    }

    /// <summary>The viewer on a save_datas folder of its own: hour folders a and b, one picture each.</summary>
    public class FileViewTests : IDisposable
    {
        /// <summary>
        /// Dispose restores this working folder.
        /// </summary>
        readonly string old_dir = Environment.CurrentDirectory;
        readonly string dir = Path.Combine(Path.GetTempPath(), "tests_" + Guid.NewGuid().ToString("N"));

        public FileViewTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "save_datas", "a"));
            Directory.CreateDirectory(Path.Combine(dir, "save_datas", "b"));
            using (Bitmap bm = new Bitmap(2, 2))
            {
                bm.Save(Path.Combine(dir, "save_datas", "a", "x.bmp"));
                bm.Save(Path.Combine(dir, "save_datas", "b", "old.bmp"));
            }
            // From here the viewer sees this folder's save_datas, and the relative paths in the
            // tests point there as well.
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = old_dir;
            Directory.Delete(dir, true);
        }

        static TreeNode Child(TreeNode node, string text)
        {
            // Single throws unless exactly one child has that text.
            return node.Nodes.Cast<TreeNode>().Single(n => n.Text == text);
        }

        static TreeView Tree(FormFileView view)
        {
            // Show creates the form's controls so the tree can be found by name; Find searches
            // nested controls, and the first match is used.
            view.Show();
            return (TreeView)view.Controls.Find("treeview_image_list", true)[0];
        }

        [Fact]
        public void Expanding_a_folder_reloads_that_folder_whatever_is_selected()
        {
            using (FormFileView view = new FormFileView())
            {
                TreeView tree = Tree(view);
                // The tree is loaded and a is selected before new.bmp is added to b, so only a
                // reload when b is expanded can list it.
                tree.Nodes[0].Expand();
                tree.SelectedNode = Child(tree.Nodes[0], "a");
                File.Copy(Path.Combine("save_datas", "a", "x.bmp"), Path.Combine("save_datas", "b", "new.bmp"));

                TreeNode b = Child(tree.Nodes[0], "b");
                b.Expand();
                // The names are sorted because the order in which files are listed is not fixed.
                Assert.Equal(new[] { "new.bmp", "old.bmp" }, b.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t));
            }
        }

        [Fact]
        public void New_pictures_in_a_new_hour_folder_are_selected_in_turn()
        {
            using (FormFileView view = new FormFileView())
            {
                TreeView tree = Tree(view);
                // Hour folder c is made after the view is shown, so it is new to the tree.
                string hour = Path.Combine("save_datas", "c");
                Directory.CreateDirectory(hour);
                foreach (string name in new[] { "y.bmp", "z.bmp" })
                {
                    File.Copy(Path.Combine("save_datas", "a", "x.bmp"), Path.Combine(hour, name));
                    view.form_file_view_notify_new_file(hour, name);
                    // DoEvents runs pending window messages before the selection is checked, and
                    // each new file in turn must become the selected node.
                    Application.DoEvents();
                    Assert.Equal(name, tree.SelectedNode.Text);
                }
            }
        }
    }

    public class ImageFileTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "tests_" + Guid.NewGuid().ToString("N"));

        public ImageFileTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Only_y_is_bt601_luma()
        {
            Bitmap bm = new Bitmap(3, 1);
            bm.SetPixel(0, 0, Color.FromArgb(255, 255, 255));
            bm.SetPixel(1, 0, Color.FromArgb(255, 0, 0));
            bm.SetPixel(2, 0, Color.FromArgb(10, 200, 30));
            // With BT.601 weights 0.299, 0.587 and 0.114, white is 255 and red is 76.2, giving 76.
            // (10, 200, 30) is 2.99 + 117.4 + 3.42 = 123.8, giving 123, so the fraction is
            // dropped.
            Assert.Equal(new byte[] { 255, 76, 123 }, bitmapHelper.ConvertBitmapToOnlyY(bm));
        }

        [Fact]
        public void Log_file_gives_its_640x480_picture_and_none_without_the_marker()
        {
            byte[] pixels = new byte[640 * 480];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = (byte)(i * 7 + i / 640);
            }
            string log = Path.Combine(dir, "log.txt");
            // The marker gives the byte count, 307200 = 640 × 480, and the raw pixels follow right
            // after the closing "<"; the text after them must be ignored.
            byte[] head = Encoding.ASCII.GetBytes("boot ok\r\n>:IMG,307200<");
            File.WriteAllBytes(log, head.Concat(pixels).Concat(Encoding.ASCII.GetBytes("\r\ndone\r\n")).ToArray());

            Bitmap bm = parser_log_file.get_img_byte_array(log);
            Assert.Equal(new Size(640, 480), bm.Size);
            foreach (int i in new[] { 0, 639, 640, 1234, pixels.Length - 1 })
            {
                Assert.Equal(Color.FromArgb(pixels[i], pixels[i], pixels[i]).ToArgb(), bm.GetPixel(i % 640, i / 640).ToArgb());
            }

            File.WriteAllText(log, "boot ok\r\nno picture here\r\n");
            // A file without the marker gives null instead of a picture.
            Assert.Null(parser_log_file.get_img_byte_array(log));
        }
    }
}
