/*
 * Reads a binary file, finds an ASCII header between a '>' and a '<' byte, parses an image length
 * from it, and turns the bytes after '<' into a 640x480 grayscale Bitmap. get_img_byte_array
 * drives the flow: it loads the whole file, scans for the delimiters, passes the header text to
 * parser_img_data_len, then hands the payload slice to parser_img_onlyY_to_bitmap. It returns null
 * when no suitable delimiter pair is found or when any exception is caught.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Linq;

namespace DebugTool
{
    class parser_log_file
    {
        // 根据图像标志，解析出具体图像的长度
        // 传入参数：str_img_flag 图像的标志，传入应该为：>:IMG,25344,动态的25344，并非为固定值
        // 函数返回值：25344 图像的长度，-1代表着出错
        public static int parser_img_data_len(string str_img_flag)
        {
            int index_img_flag = str_img_flag.IndexOf(">:IMG,");
            if (-1 == index_img_flag)
            {
                return -1;
            }


            // The length is whatever follows the last comma, so ">:IMG,25344" gives the comma at
            // index 5 and converts "25344" to 25344.
            index_img_flag = str_img_flag.LastIndexOf(',');
            if (-1 == index_img_flag)
            {
                return -1;
            }

            index_img_flag += 1;
            if (index_img_flag >= str_img_flag.Length)
            {
                return -1;
            }

            return System.Convert.ToInt32(str_img_flag.Substring(index_img_flag));
        }

        // 仅仅有Y的图像数据转为Bitmap, 注意640*480
        public static Bitmap parser_img_onlyY_to_bitmap(byte[] by_img_data)
        {
 
            Bitmap bitmap_img = new Bitmap(640, 480); // 图像宽度640,图像高度480
            int row, col;

            for (row = 0; row < 480; row++)
                for (col = 0; col < 640; col++)
                {
                    // One gray byte per pixel in row-major order, so the data must hold at least
                    // 640*480 = 307200 bytes; row 2, col 5 reads index 1285.
                    byte gray_value = by_img_data[row * 640 + col]; // 灰度值
                    Color co = Color.FromArgb(gray_value, gray_value, gray_value);

                    bitmap_img.SetPixel(col, row, co);
                }

            return bitmap_img;
        }

        
        // 读取BIN图像文件，并转换成bitmap
        public static Bitmap get_img_byte_array(string str_path)
        {

            try
            {
                int i;
                int img_data_len;

                int index_flag_b = -1;
                int index_flag_e = -1;

                // 字节流的读取
                FileStream file_stream = new FileStream(str_path, FileMode.Open);
                int file_len = (int)file_stream.Length;
                byte[] by_total = new byte[file_len];

                file_stream.Read(by_total, 0, file_len);
                file_stream.Close();

                // 1. 查找>字符 和 < 字符
                for (i = 0; i < file_len; i++)
                {
                    // Every '>' overwrites the start index, so the header begins at the last '>'
                    // seen before the terminating '<'.
                    if (by_total[i] == Encoding.ASCII.GetBytes(">")[0])
                    {
                        index_flag_b = i;
                    }

                    if (by_total[i] == Encoding.ASCII.GetBytes("<")[0])
                    {
                        index_flag_e = i;

                        // A '<' met before any '>' is recorded but does not stop the scan; the
                        // loop breaks only at the first '<' after a '>'.
                        if (-1 != index_flag_b) 
                            break;
                    }
                }

                // 2. 处理数据
                if ((-1 != index_flag_b) && (-1 != index_flag_e) && (index_flag_e > index_flag_b))
                {
                    // 2.1 读取出图像的长度
                    int img_flag_len = index_flag_e - index_flag_b;

                    byte[] by_img_flag = by_total.Skip(index_flag_b).Take(img_flag_len).ToArray();
                    // The header text runs from '>' up to, but not including, '<', matching the
                    // ">:IMG,<length>" form expected by parser_img_data_len.
                    String str_img_flag = Encoding.ASCII.GetString(by_img_flag);
                    Console.WriteLine(str_img_flag);

                    img_data_len = parser_img_data_len(str_img_flag);
                    // Pixel bytes start immediately after '<' and take the parsed length.
                    return parser_img_onlyY_to_bitmap(by_total.Skip(index_flag_e + 1).Take(img_data_len).ToArray());

                }
 
                return null;
            }
            catch (Exception e)
            {
                // Any exception, not only IO errors, is printed here, and the method then falls
                // through to return null.
                Console.WriteLine("There is an IOException");
                Console.WriteLine(e.Message);
            }
            Console.WriteLine("Write to File Succeed!");

            return null;
        }
 
    }
}
