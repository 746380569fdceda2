/*
 * Converts between System.Drawing bitmaps and raw image buffers: RGB to an 8-bit luma array, and
 * 8-bit gray or packed YCbYCr pixel data back to bitmaps. Each pixel is read or written with
 * GetPixel or SetPixel. The decoders index row-major data with no row padding and do not check the
 * buffer length; CommTaskFrameDisp checks it before calling them.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace DebugTool
{
    class bitmapHelper
    {
        /// <summary>
        /// Weights 0.299, 0.587 and 0.114 give each pixel's luma, truncated to a byte. The output
        /// is width·height bytes, row by row.
        /// </summary>
        public static byte[] ConvertBitmapToOnlyY(Bitmap bm)
        {
            int width = bm.Width;
            int height = bm.Height;
            Color currColor;
            byte[] bys_img_y = new byte[width * height];
            for (int m = 0; m < height; m++)
            {
                for (int n = 0; n < width; n++)
                {
                    currColor = bm.GetPixel(n, m); //得到该颜色
                    currColor.ToArgb();  //转换32位模式
                    bys_img_y[(m * width + n)] = (byte)(currColor.R * 0.299 + currColor.G * 0.587 + currColor.B * 0.114);
                }
            }
            return bys_img_y;

        }

        /// <summary>
        /// Each byte goes to R, G and B alike, so the result is gray. by_img_data must hold
        /// width·height bytes.
        /// </summary>
        public static Bitmap parser_img_onlyY_to_bitmap(byte[] by_img_data, int width, int height)
        {
            Bitmap b = new Bitmap(width, height);

            int R, G, B;
            for (int m = 0; m < height; m++)
            {
                for (int n = 0; n < width; n++)
                {
                    byte bytTemp = by_img_data[(m * width + n)];
                    B = bytTemp;
                    G = bytTemp;
                    R = bytTemp;
                    if (R < 0)
                    {
                        R = 0;
                    }
                    if (R > 255)
                    {
                        R = 255;
                    }

                    if (G < 0)
                    {
                        G = 0;
                    }
                    if (G > 255)
                    {
                        G = 255;
                    }
                    if (B < 0)
                    {
                        B = 0;
                    }
                    if (B > 255)
                    {
                        B = 255;
                    }

                    Color color = Color.FromArgb(R, G, B);
                    b.SetPixel(n, m, color);
                }
            }
            return b;
        }

        /// <summary>
        /// Each pair of pixels shares 4 bytes, Y0 Cb Y1 Cr: each pixel takes its own Y plus the
        /// pair's Cb and Cr, read forward from an even pixel and backward from an odd one. The
        /// conversion uses full-range YCbCr factors and clamps to 0–255. For example, Y 128, Cb
        /// 128, Cr 228 gives R 268, clamped to 255, then G 56 and B 128.
        /// </summary>
        public static Bitmap parser_img_YCbYCr_to_bitmap(byte[] by_img_data, int width, int height)
        {
            Bitmap b = new Bitmap(width, height);
            int R, G, B, Cb, Cr;
            for (int m = 0; m < height; m++)
            {
                for (int n = 0; n < width; n++)
                {
                    byte bytTemp = by_img_data[(m * width * 2 + n * 2)];
                    if ((n % 2) == 0)
                    {
                        Cb = by_img_data[(m * width * 2 + n * 2 + 1)];
                        Cr = by_img_data[(m * width * 2 + n * 2 + 3)];
                    }
                    else
                    {
                        Cb = by_img_data[(m * width * 2 + n * 2 - 1)];
                        Cr = by_img_data[(m * width * 2 + n * 2 + 1)];

                    }
                    R = (int)(bytTemp + 1.402 * (Cr - 128));
                    G = (int)(bytTemp - 0.34414 * (Cb - 128) - 0.71414 * (Cr - 128));
                    B = (int)(bytTemp + 1.772 * (Cb - 128));
                    if (R < 0)
                    {
                        R = 0;
                    }
                    if (R > 255)
                    {
                        R = 255;
                    }

                    if (G < 0)
                    {
                        G = 0;
                    }
                    if (G > 255)
                    {
                        G = 255;
                    }
                    if (B < 0)
                    {
                        B = 0;
                    }
                    if (B > 255)
                    {
                        B = 255;
                    }

                    Color color = Color.FromArgb(R, G, B);
                    b.SetPixel(n, m, color);
                }
            }
            return b;
        }

        public static void SaveBitMapToFile(string strFileName, Bitmap bm)
        {
        }



    }
}
