// Start of the device stand-in (stubs/, no part of the programs), and the writer of a pkg file in the
// format upgrade_tool's firmware_file reads, for trying the upgrade tool.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DeviceStub
{
    public static class Pkg
    {
        /// <summary>
        /// 32-byte big-endian header (magic 0, body length, 4 zero bytes, CRC32 and MD5 of the
        /// body), then the body: 64 bytes of notes, 8 BCD date bytes, data length, data CRC32, data
        /// length again, data offset 0, flag 0 and 3 zero bytes, 16-byte project code, 16-byte
        /// hardware code (empty), and the data at body offset 224.
        /// </summary>
        public static byte[] Make(byte[] data, string notes, string project_code)
        {
            byte[] body = new byte[224 + data.Length];
            Encoding.ASCII.GetBytes(notes, 0, Math.Min(notes.Length, 63), body, 0);
            DateTime now = DateTime.Now;
            int[] date = { now.Year / 100, now.Year % 100, now.Month, now.Day, now.Hour, now.Minute, now.Second, 0 };
            for (int i = 0; i < date.Length; i++)
            {
                body[64 + i] = (byte)(((date[i] / 10) << 4) | (date[i] % 10));
            }
            uint crc = Force.Crc32.Crc32Algorithm.Compute(data);
            PutBE(body, 72, (uint)data.Length);
            PutBE(body, 76, crc);
            PutBE(body, 80, (uint)data.Length);
            PutBE(body, 84, 0);
            Encoding.ASCII.GetBytes(project_code, 0, Math.Min(project_code.Length, 16), body, 92);
            Buffer.BlockCopy(data, 0, body, 224, data.Length);

            byte[] pkg = new byte[32 + body.Length];
            PutBE(pkg, 4, (uint)body.Length);
            PutBE(pkg, 12, Force.Crc32.Crc32Algorithm.Compute(body));
            using (MD5 md5 = MD5.Create())
            {
                md5.ComputeHash(body).CopyTo(pkg, 16);
            }
            Buffer.BlockCopy(body, 0, pkg, 32, body.Length);
            return pkg;
        }

        static void PutBE(byte[] buf, int offset, uint value)
        {
            buf[offset] = (byte)(value >> 24);
            buf[offset + 1] = (byte)(value >> 16);
            buf[offset + 2] = (byte)(value >> 8);
            buf[offset + 3] = (byte)value;
        }
    }

    public static class Program
    {
        const string Usage =
            "usage: DeviceStub.exe [--dialect generic|v133|x1500] [--mode app|boot] [--project CODE] [--device-id ID]\n" +
            "                      [--image-type 0|1] [--image-size WxH] [--image-file FILE] <device path>\n" +
            "       DeviceStub.exe mkpkg <data file> <notes> <project code> <out.pkg>";

        public static int Main(string[] args)
        {
            if (args.Length == 5 && args[0] == "mkpkg")
            {
                File.WriteAllBytes(args[4], Pkg.Make(File.ReadAllBytes(args[1]), args[2], args[3]));
                Console.WriteLine("{0}: {1} bytes", args[4], new FileInfo(args[4]).Length);
                return 0;
            }
            DeviceOptions opt = new DeviceOptions();
            string path = null;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--dialect": opt.Dialect = args[++i]; break;
                        case "--mode": opt.StartInBoot = args[++i] == "boot"; break;
                        case "--project": opt.ProjectCode = args[++i]; break;
                        case "--device-id": opt.DeviceId = args[++i]; break;
                        case "--image-type": opt.ImageType = int.Parse(args[++i]); break;
                        case "--image-size":
                            string[] wh = args[++i].Split('x');
                            opt.ImageWidth = int.Parse(wh[0]);
                            opt.ImageHeight = int.Parse(wh[1]);
                            break;
                        case "--image-file": opt.ImageFile = args[++i]; break;
                        default:
                            if (args[i].StartsWith("-") || path != null)
                            {
                                throw new ArgumentException(args[i]);
                            }
                            path = args[i];
                            break;
                    }
                }
                if (path == null || (opt.Dialect != "generic" && opt.Dialect != "v133" && opt.Dialect != "x1500"))
                {
                    throw new ArgumentException("device path or dialect");
                }
            }
            catch (Exception)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Console.WriteLine("[device] {0} on {1}, {2} mode, project {3}, id {4}, image {5}x{6} type {7}, kept in {8}",
                              opt.Dialect, path, opt.StartInBoot ? "boot" : "app", opt.ProjectCode, opt.DeviceId,
                              opt.ImageWidth, opt.ImageHeight, opt.ImageType, opt.ImageFile);
            Device device = new Device(opt);
            device.Start(path);
            device.Wait();
            return 0;
        }
    }
}
