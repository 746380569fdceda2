/*
 * Declares P/Invoke bindings to two native decoder libraries. DecodeOnlyY passes image bytes and
 * their dimensions to the decoder and wraps any result of positive length in a DecodeData.
 */
using System;
using System.Runtime.InteropServices;

namespace DebugTool
{
    /*
     * 动态调用库文件
     * 1-imgProcQR.dll ：EA_vDebugInit
     * 2-imgProcQR_multi.dll ：EA_iDecoderGRAY
     */
    class DecodeLib
    {
        #region dll struts

        [DllImport("Kernel32.dll")]
        public static extern int LoadLibrary(string lpFileName);

        [DllImport("Kernel32.dll")]
        public static extern bool FreeLibrary(int hModule);

        [DllImport("Kernel32.dll")]
        public static extern IntPtr GetProcAddress(int hModule, string lpProcName);

        #endregion

        #region dll methods

        [DllImport("imgProcQR.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EA_vDebugInit(string name);

        [DllImport("imgProcQR_multi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EA_iDecoderGRAY(
             [MarshalAs(UnmanagedType.LPArray)] byte[] imgdata,
             int w,
             int h,
             ref int type,
             [MarshalAs(UnmanagedType.LPArray)] byte[] result,
             int resultlen);
        #endregion

        public static DecodeData DecodeOnlyY(byte[] bydata, int nWidth, int nHeight)
        {
            try
            {
                // The decoder is given 2048 bytes of room. A returned size above that makes the
                // DecodeData copy throw, and the catch then returns null.
                byte[] byres = new byte[2048];
                int nSize = -1;
                // Goes in as 1 and comes back by ref, possibly changed by the decoder, as the
                // result's type.
                int ntype = 1;//1条码类型
                // The init call runs on every decode, and its return value is overwritten by the
                // next call.
                nSize = EA_vDebugInit("");
                nSize = EA_iDecoderGRAY(bydata, nWidth, nHeight, ref ntype, byres, 2048);
                if (nSize > 0)
                {
                    return new DecodeData(ntype, byres, nSize);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
