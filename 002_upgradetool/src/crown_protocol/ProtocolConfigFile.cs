/*
 * Holds one configuration blob whose first 11 bytes are the packed FileHead, and accepts a new
 * blob only after CheckByteData confirms the header size, the declared file size and an XOR check
 * over the body. The ByteData setter is the single gate: the constructor and loadfile both pass
 * through it, so an object built from rejected bytes ends up with ByteData null. HeadData
 * re-marshals the header from the stored bytes on each read, and savefile writes the stored bytes
 * back out unchanged.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace crown_protocol
{
    public class ProtocolConfigFile
    {
      /// <summary>
      /// Pack=1 with sequential layout gives exactly 11 bytes with no padding: 2 type bytes, 3
      /// version bytes, head size, a 2-byte file size in native byte order, config size, LRC and
      /// flag. CheckByteData relies on this size matching ucHeadSize.
      /// </summary>
      [StructLayout(LayoutKind.Sequential,Pack=1)]
      public struct FileHead
            {
              [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
              private byte[] ucFileType;
              
              [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
              private byte[] ucVersion;
              
              //header size -- struct FIle heade
              public byte ucHeadSize;
              
              //文件大小 file size
              public UInt16 usFileSize;
              
              //配置信息大小
              public byte ucConfigSize;
              
              public byte ucLrc;
              
              //是否加密标识
              public byte ucConfigFlag;
            }
            public const int SIZE_CONFIG_FILE = 461;

            byte[] byteData;
        public static byte[] StructToBytes(Object structObj)
        {
            // Copies through a temporary unmanaged buffer of the marshalled size, so the output
            // follows the packed layout, 11 bytes for FileHead.
            int size = Marshal.SizeOf(structObj);
            byte[] bytes = new byte[size];
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将结构体拷到分配好的内存空间
            Marshal.StructureToPtr(structObj, structPtr, false);
            //从内存空间拷到byte数组
            Marshal.Copy(structPtr, bytes, 0, size);
            //释放内存空间
            Marshal.FreeHGlobal(structPtr);
            return bytes;
        }
        
        //byte[] 转换成结构体
        public static Object BytesToStruct(byte[] bytes, Type type)  
        {  
            //得到结构体的大小  
            int size = Marshal.SizeOf(type);  
            //byte数组长度小于结构体的大小  
            if (size > bytes.Length)  
            {  
                //返回空  
                return null;  
            }  
            //分配结构体大小的内存空间  
            IntPtr structPtr = Marshal.AllocHGlobal(size);  
            //将byte数组拷到分配好的内存空间  
            Marshal.Copy(bytes, 0, structPtr, size);  
            //将内存空间转换为目标结构体  
            object obj = Marshal.PtrToStructure(structPtr, type);  
            //释放内存空间  
            Marshal.FreeHGlobal(structPtr);  
            //返回结构体  
            return obj;  
        }
              
      
            /// <summary>
            /// The getter hands out the stored array itself, so a caller that modifies it changes
            /// this object's data without re-validation.
            /// </summary>
            public byte[] ByteData{
                get{
                    return byteData;
                }
                set{
                    if(value!=null)
                    {
                        // A non-null value that fails validation is ignored and the previous
                        // contents are kept; only null clears the data.
                        if(CheckByteData(value,value.Length))
                        {
                            // Stores a private copy, so later changes to the caller's array cannot
                            // get past the check.
                            byteData = new byte[value.Length];
                            System.Buffer.BlockCopy(value, 0, byteData, 0, value.Length);
                        }
                    }
                    else
                    {
                        byteData = null;
                    }
                }
            }


            public FileHead HeadData{
                get{
                    // Decodes from byteData on every read; it needs a buffer of at least 11 bytes,
                    // which holds once ByteData has accepted one.
                    return (FileHead)BytesToStruct(byteData,typeof(FileHead));
                }
            }
            
            /// <summary>
            /// Returns the XOR of len bytes starting at offset, or 0 when len is 0: sum starts with
            /// the first byte and the inner loop XORs the rest within a single pass of the outer
            /// loop. Example: 0x01, 0x02, 0x04 gives 0x07.
            /// </summary>
            public static byte LrcCheck(byte[] bydata, int offset, int len)
            {
                int sum = 0;
                
                if (len > 0)
                    sum = bydata[offset];
                
                for (int i=0;i<len;i++)
                {
                    for (i = 1; i < len; i++)
                    {
                        sum = sum ^ bydata[offset + i];
                    }
                }
                return (byte)sum;
            }
            
            /// <summary>
            /// Valid when the buffer holds a whole header, ucHeadSize equals the 11-byte header
            /// size, usFileSize lies between 11 and len, and the XOR of the bytes from the header
            /// end up to usFileSize equals ucLrc. Bytes past usFileSize are kept but not checked.
            /// </summary>
            public static bool CheckByteData(byte[] bydata,int len){
                if(len<System.Runtime.InteropServices.Marshal.SizeOf(typeof(FileHead)))
                    return false;
                
                FileHead filehead;
                filehead = (FileHead)BytesToStruct(bydata,typeof(FileHead));
                
                if(filehead.ucHeadSize != Marshal.SizeOf(typeof(FileHead)))
                    return false;
                //check len
                if(filehead.usFileSize>len || filehead.usFileSize<Marshal.SizeOf(typeof(FileHead)))
                    return false;
                
                //check lrc
                if(filehead.ucLrc != LrcCheck(bydata,filehead.ucHeadSize,filehead.usFileSize-filehead.ucHeadSize))
                    return false;
                
                return true;
            }
            
            public ProtocolConfigFile(byte[] initData)
            {
              // Goes through the validating setter; the field starts as null, so rejected or null
              // input leaves ByteData null.
              ByteData = initData;
            }
            
            //load
            public static ProtocolConfigFile loadfile(string path)
            {
                byte[] bytes;
                // FileMode.Open throws if the file does not exist; an empty file returns null
                // rather than an object.
                using (FileStream fs = new FileStream(path, FileMode.Open))
                {
                    if (fs.Length > 0)
                    {
                        bytes = new byte[fs.Length];
                        fs.Read(bytes, 0, bytes.Length);
                        // The object is returned even when validation fails, in which case its
                        // ByteData is null.
                        return new ProtocolConfigFile(bytes);
                    }
                }
                return null;
            }
            
            //save
            public void savefile(string filepath)
            {
                // FileMode.Create replaces any existing file; byteData must be non-null here.
                using (FileStream fs = new FileStream(filepath, FileMode.Create))
                {
                    BinaryWriter w = new BinaryWriter(fs);

                    w.Write(byteData, 0, byteData.Length);
                    w.Close();
                }
            }
            public void savefile(string basedir,string filename)
            {
                // Joins with a backslash separator; CreateDirectory does nothing when the folder
                // exists and creates any missing parents otherwise.
                string filepath = basedir+"\\"+filename;
                Directory.CreateDirectory(basedir);
                savefile(filepath);
            }
      }
}
