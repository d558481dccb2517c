using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using NetShopEngine;

namespace NetShop.Common
{
    /// <summary>
    /// Makes pictures small enough for a host's size limit.
    /// </summary>
    public static class ImageCompress
    {
        /// <summary>
        /// The picture as a JPEG of at most maxSize bytes: saved at a lower quality, then smaller,
        /// until it fits. The picture unchanged when it can't be read (picName names it in the log).
        /// </summary>
        public static byte[] CompressImageByData(byte[] data, long maxSize, string picName)
        {
            try
            {
                ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                using (MemoryStream input = new MemoryStream(data))
                using (Image source = Image.FromStream(input))
                {
                    double scale = 1;
                    byte[] result = data;
                    for (int quality = 90; result.Length > maxSize && scale > 0.05; quality -= 20)
                    {
                        if (quality < 30)
                        {
                            quality = 30;
                            scale *= 0.7;
                        }
                        int w = Math.Max(1, (int)(source.Width * scale)), h = Math.Max(1, (int)(source.Height * scale));
                        using (Bitmap bmp = new Bitmap(source, w, h))
                        using (MemoryStream output = new MemoryStream())
                        using (EncoderParameters p = new EncoderParameters(1))
                        {
                            p.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                            bmp.Save(output, jpeg, p);
                            result = output.ToArray();
                        }
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog("压缩图片失败 " + picName + ": " + ex.Message);
                return data;
            }
        }
    }
}
