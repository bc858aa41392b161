/*
 * Finds, names and converts image files kept in an Images folder under the application's roaming
 * data folder. GetImageNodeResFile and SearchImageResPathByID scan that folder and return the
 * first file whose name without extension equals, or merely contains, the given id, and an empty
 * string when the folder is missing or nothing matches. CreateImageResPath builds the id.png path
 * in the same folder and creates the folder if needed, so a file saved there can later be found by
 * id. ConvertBitmapSource2BitmapImage turns an in-memory image into a BitmapImage by
 * round-tripping it through JPEG.
 */
using ELLEDEX.Infrastructure.Log;
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ELLEDEX.Infrastructure
{
    public class ImageUtil
    {
        private static readonly string RefImageNodeResFolderName = "Images";

        /// <summary>
        /// 获得主题图片
        /// </summary>
        /// <param name="id">图片id</param>
        /// <returns></returns>
        public static string GetImageNodeResFile(string id)
        {
            //1、获取存放图片的文件夹
            string refPath = Utils.GetRootFolder() + @"\" + RefImageNodeResFolderName;
            // Empty string, not null, is the not-found result in both lookups, so callers must
            // test for empty.
            if (!Directory.Exists(refPath))
            {
                return "";
            }
            //2、获取文件夹下的文件
            string[] fileArray = Directory.GetFiles(refPath);
            foreach (var file in fileArray)
            {
                //获取图片名称
                string str = Path.GetFileNameWithoutExtension(file);
                // string.Equals here is ordinal and case-sensitive, so id "a1" does not match
                // A1.png; the first match in the order GetFiles lists the files is returned.
                if (str.Equals(id))
                {
                    return file;
                }
            }
            return "";
        }

        /// <summary>
        /// 搜索图片资源地址
        /// </summary>
        /// <param name="id">图片id</param>
        /// <returns></returns>
        public static string SearchImageResPathByID(string id)
        {
            string refPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + "RensaTro" + @"\" + "1.0.0.0" + @"\" + RefImageNodeResFolderName;
            if (!Directory.Exists(refPath))
            {
                return "";
            }

            string[] fileArray = Directory.GetFiles(refPath);
            foreach (var file in fileArray)
            {
                string str = Path.GetFileNameWithoutExtension(file);
                // This is a substring test: an id of "12" also matches 123.png or x12.png, and
                // whichever such file GetFiles lists first is returned.
                if (str.Contains(id))
                {
                    return file;
                }
            }
            return "";
        }

        /// <summary>
        /// 创建图片资源路径
        /// </summary>
        /// <param name="id">图片ID</param>
        /// <returns></returns>
        public static string CreateImageResPath(string id)
        {
            string refPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + "RensaTro" + @"\" + "1.0.0.0" + @"\" + RefImageNodeResFolderName;
            string str = id + ".png";
            if (!Directory.Exists(refPath))
            {
                Directory.CreateDirectory(refPath);
            }
            // Only the path is built here; no file is written, and the .png extension is fixed
            // whatever format the caller saves.
            return refPath + @"\" + str;
        }

        /// <summary>
        /// 将BitmapSource图像转换为BitmapImage
        /// </summary>
        /// <param name="bitmapSource"></param>
        /// <returns></returns>
        public static BitmapImage ConvertBitmapSource2BitmapImage(BitmapSource bitmapSource)
        {
            try
            {
                // JPEG encoding is lossy and has no alpha channel, so transparent areas of the
                // source do not survive the conversion.
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                MemoryStream memoryStream = new MemoryStream();
                BitmapImage bitmapImage = new BitmapImage();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                encoder.Save(memoryStream);
                // Save leaves the stream positioned at its end; rewinding lets BitmapImage read
                // from the first byte.
                memoryStream.Position = 0;
                bitmapImage.BeginInit();
                // OnLoad makes EndInit decode the whole stream immediately, which is what allows
                // the stream to be closed right afterwards.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.EndInit();

                memoryStream.Close();
                return bitmapImage;
            }
            catch (Exception ex)
            {
                Logger.LogException("Exception Occurred When Convert BitmapSource to BitmapImage !", ex);
                // Any failure is logged and turned into null, so callers must check for null
                // rather than catch an exception.
                return null;
            }
        }
    }
}
