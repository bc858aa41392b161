/*
 * Builds the application's data paths under the user's roaming application-data folder and copies
 * an extension-less file into the images folder as a PNG. Both properties rebuild their path on
 * every read.
 */
using System;
using System.IO;

namespace ELLEDEX.Infrastructure
{
    public class ZipPath
    {
        public static string filePath;
        public static string tempFilePath
        {

            get
            {
                // Only builds the path; the folder is not created here.
                string tempFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RensaTro\\" + "1.0.0.0" + "\\" + "\\temp";

                return tempFilePath;
            }
        }

        public static string LocationFileToImageDir
        {
            get
            {
                string imageDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RensaTro\\" + "1.0.0.0" + "\\" + "\\Images" + "\\";
                string imageRootDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RensaTro\\" + "1.0.0.0" + "\\" + "\\Images";
                // Creates the folder on first use. The returned path ends with a separator so a
                // file name can be appended directly.
                if (!Directory.Exists(imageRootDir))
                {
                    Directory.CreateDirectory(imageRootDir);
                }

                return imageDir;
            }
        }

        public static void CopyFileToOtherFile(string filePath)
        {
            DirectoryInfo info = new DirectoryInfo(filePath);
            string parentPath = info.FullName;
            string fileName = info.Name;
            // Only a path without an extension is copied; one with an extension is left alone. The
            // copy gets ".png" appended to its name and overwrites any existing file. A directory
            // at that destination is deleted first, since File.Copy cannot replace a directory.
            if (string.IsNullOrEmpty(info.Extension))
            {
                fileName = fileName + ".png";
                string redestinationPath = ZipPath.LocationFileToImageDir + fileName;
                if (Directory.Exists(redestinationPath))
                {
                    Directory.Delete(redestinationPath, true);
                }
                File.Copy(parentPath, redestinationPath, true);
            }

        }
    }
}
