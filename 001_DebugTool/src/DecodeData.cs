/*
 * Holds one decode result: a type code and its own copy of the result bytes. The copying
 * constructor needs data_len no larger than data's length, or BlockCopy throws.
 */
using System;

namespace DebugTool
{
    //只记录QR条码
    class DecodeData
    {
        public int ntype;//类型
        public byte[] dec_datas;//插入的数据
        public int dec_datalen;//插入数据长度
        public DecodeData() 
        {
            ntype = 0;
            dec_datas = null;
            dec_datalen = 0;
        }
        public DecodeData(int ntype,byte[] data,int data_len)
        {
            this.ntype = ntype;
            dec_datas = new byte[data_len];
            Buffer.BlockCopy(data, 0, dec_datas, 0, data_len);
            dec_datalen = data_len;
        }
    }
}
