/*
 * Zips a single file or a whole directory tree with SharpZipLib, extracts an archive into a
 * directory, and copies large files in chunks. Zipping a directory takes two steps.
 * GetAllDirectories walks the tree and fills the instance lists files and paths.
 * ZipFileFromDirectory then writes one entry per file and one directory entry per empty folder,
 * and clears both lists. Those lists live on the one instance from GetInstance, so one directory
 * zip must finish before the next begins. Extraction returns the paths it wrote.
 */
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ELLEDEX.Infrastructure
{
    public class ZipHelper
    {
        private static ZipHelper zip;
        private ZipHelper() { }
       public static ZipHelper GetInstance()
        {
                if (zip == null)
                {
                    zip = new ZipHelper();
                }
                return zip;
          
        }



        /// <summary>
        /// Full paths of every file found under the current root, filled by GetAllDirectories and
        /// emptied after they are zipped.
        /// </summary>
        List<string> files = new List<string>();
        /// <summary>
        /// Holds folders with neither files nor subfolders, so the archive can keep them.
        /// </summary>
        List<string> paths = new List<string>();        //空数据目录

        public void ZipFile(string fileToZip, string zipedFile,string fileName)
        {
            // Throws before the archive is created, so a missing source leaves no archive file
            // behind.
            if (!File.Exists(fileToZip))
            {
                throw new FileNotFoundException("The specified file " + fileToZip + " could not be found. Zipping aborderd");
            }
            FileStream fileStreamIn = new FileStream(fileToZip, FileMode.Open, FileAccess.Read);
            ZipOutputStream zipOutStream = new ZipOutputStream(File.Create(zipedFile));

            // The archive gets exactly one entry, named fileName rather than after the source
            // path.
            ZipEntry entry = new ZipEntry(fileName);
            zipOutStream.PutNextEntry(entry);

            zipOutStream.SetLevel(1);
            byte[] buffer = new byte[2048];
            // The first read happens before the loop. An empty source writes nothing, and the loop
            // never runs.
            int sizeRead = fileStreamIn.Read(buffer, 0, buffer.Length); ;
            zipOutStream.Write(buffer, 0, sizeRead);
            try
            {
                // Reads until the running total reaches the file length, so a 5000-byte file goes
                // in as 2048, 2048 and 904 bytes.
                while (sizeRead < fileStreamIn.Length)
                {
                    int readSize = fileStreamIn.Read(buffer, 0, buffer.Length);
                    zipOutStream.Write(buffer, 0, readSize);
                    sizeRead = sizeRead + readSize;
                }
            }
            catch (Exception ex)
            {
                GC.Collect();
                Logger.LogException("压缩文件时出错！",ex);
                throw ex;
            }
           
            zipOutStream.Finish();
            zipOutStream.Close();
            fileStreamIn.Close();
            GC.Collect();
        }


        /// <summary>
        /// 压缩文件入口
        /// </summary>
        /// <param name="rootPath">压缩的文件或文件夹名</param>
        /// <param name="destinationPath">压缩后的文件名</param>
        /// <param name="compressLevel">压缩级别，取0-9的整数</param>
        public void ZipFileFromDirectory(string rootPath, string destinationPath, int compressLevel)
        {
            // Appends to files and paths, which must be empty on entry; anything left in them
            // would end up in this archive too.
            GetAllDirectories(rootPath);
            // Entry names are relative to rootPath: with rootPath "C:\data", the file
            // "C:\data\a\b.txt" becomes the entry "a\b.txt".
            string pathSplit = rootPath + "\\";
            Crc32 crc = new Crc32();
            ZipOutputStream ZipSteam = new ZipOutputStream(File.Create(destinationPath));
            ZipSteam.SetLevel(compressLevel);
            foreach (string file in files)
            {
                FileStream fileStream = File.OpenRead(file);
                // Each file is read whole into one buffer, so memory use grows with the largest
                // file.
                byte[] buffer = new byte[fileStream.Length];
                fileStream.Read(buffer, 0, buffer.Length);
                ZipEntry entry = new ZipEntry(file.Replace(pathSplit, string.Empty));
                entry.DateTime = DateTime.Now;
                entry.Size = fileStream.Length;
                fileStream.Close();
                // The entry gets its CRC, size and current-time stamp before PutNextEntry.
                crc.Reset();
                crc.Update(buffer);
                entry.Crc = crc.Value;
                ZipSteam.PutNextEntry(entry);
                ZipSteam.Write(buffer, 0, buffer.Length);
            }
            files.Clear();
            //空文件夹
            foreach (string path in paths)
            {
                // A trailing "/" marks a directory entry. If rootPath itself is empty, it contains
                // no pathSplit, so its entry is the full rootPath plus "/".
                ZipEntry entry = new ZipEntry(path.Replace(pathSplit, string.Empty) + "/");
                ZipSteam.PutNextEntry(entry);
            }
            paths.Clear();
            ZipSteam.Finish();
            ZipSteam.Close();
            GC.Collect();
        }

        /// <summary>
        /// Walks depth-first, visiting subfolders before adding the folder's own files, so deeper
        /// files come first in files.
        /// </summary>
        private void GetAllDirectories(string rootPath)
        {
            string[] dirs = Directory.GetDirectories(rootPath);
            foreach (string dir in dirs)
            {
                GetAllDirectories(dir);
            }
            string[] allFiles = Directory.GetFiles(rootPath);
            foreach (string item in allFiles)
            {
                files.Add(item);
            }
            // True only for a folder with no subfolders and no files. A folder holding only empty
            // subfolders is not recorded itself, but those subfolders are, which recreates it on
            // extraction.
            if (dirs.Length == allFiles.Length && allFiles.Length == 0)
                paths.Add(rootPath);
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="zipfilepath">压缩文件路径</param>
        /// <param name="unzippath">解压目标路径</param> 
        public  List<string> UnZip(string zipfilepath, string unzippath)
        {
            var ret = new List<string>();
            // Ensures a trailing backslash so entry names can be appended directly: "C:\out"
            // becomes "C:\out\".
            if (!(unzippath.EndsWith("\\") || unzippath.EndsWith(":\\")))
            {
                unzippath = unzippath + "\\";
            }
            using (ZipInputStream inputStream = new ZipInputStream(File.OpenRead(zipfilepath)))
            {
                try
                {
                    ZipEntry zipEntry;
                    while ((zipEntry = inputStream.GetNextEntry()) != null)
                    {
                        // For a target ending in a separator, GetDirectoryName returns the target
                        // itself, so the target folder exists once any entry is read.
                        string directoryName = Path.GetDirectoryName(unzippath);
                        string fileName = Path.GetFileName(zipEntry.Name);
                        if (!string.IsNullOrEmpty(directoryName))
                        {
                            Directory.CreateDirectory(directoryName);
                        }
                        // Directory entries such as "sub/" have an empty file name and are
                        // skipped; their folders come only from the files inside them.
                        if (fileName != String.Empty)
                        {
                            // Entries with a compressed size of zero are skipped and produce no
                            // file.
                            if (zipEntry.CompressedSize == 0)
                            {
                                continue;
                            }
                            string entryFullPath = Path.GetFullPath(unzippath + zipEntry.Name);
                            // An entry whose resolved path falls outside the target, such as
                            // "..\x.txt", is skipped. The comparison ignores case, as Windows
                            // paths do.
                            if (!entryFullPath.StartsWith(Path.GetFullPath(unzippath), StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            directoryName = Path.GetDirectoryName(unzippath + zipEntry.Name);
                            Directory.CreateDirectory(directoryName);
                            // The list records unzippath joined with the entry name as stored, not
                            // the normalized full path.
                            ret.Add(unzippath + zipEntry.Name);
                            FileStream outStream = File.Create(unzippath + zipEntry.Name);
                            int size = 2048;
                            byte[] buffer = new byte[2048];
                            // Copies the current entry in 2048-byte blocks until Read returns 0 at
                            // the end of that entry.
                            while (true)
                            {
                                size = inputStream.Read(buffer, 0, buffer.Length);
                                if (size > 0)
                                {
                                    outStream.Write(buffer, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            outStream.Close();
                        }
                    }
                    return ret;
                }
                catch(ZipException ex) when (ex.Message.Contains("0xA01C7D88"))
                {
                    Logger.LogException("解压文件被加密！", ex);
                    throw ex;
                }
                catch (Exception ex)
                {
                    Logger.LogException("解压文件时出错！", ex);                    
                    throw;
                }
                finally
                {
                    inputStream.Dispose();
                    inputStream.Close();
                    GC.Collect();
                }
                
            }
        }
        /// <summary>  
        /// 复制文件，支持大文件  
        /// </summary>  
        /// <param name="fromPath">原文件路径</param>  
        /// <param name="toPath">新文件路径</param>  
        /// <param name="eachReadLength">每次读入长度（默认5M）</param>  
        public static bool CopyFile(string fromPath, string toPath, int eachReadLength = 5 * 1024 * 1024)
        {
            // Overwrites toPath and returns true or throws, never false.
            FileStream fromStream = new FileStream(fromPath, FileMode.Open, FileAccess.Read);
            FileStream toStream = new FileStream(toPath, FileMode.Create, FileAccess.Write);
            int readSize = 0;
            if (eachReadLength < fromStream.Length)
            {
                byte[] buffer = new byte[eachReadLength];
                long count = 0;       //已经读写大小  
                // With a 12 MB file and 5 MB chunks, the loop copies at 0 and at 5 MB and stops
                // with count at 10 MB; the last 2 MB are copied below. If the length is an exact
                // multiple of the chunk, the remainder is 0.
                while (count <= fromStream.Length - eachReadLength)
                {
                    readSize = fromStream.Read(buffer, 0, eachReadLength);
                    fromStream.Flush();
                    toStream.Write(buffer, 0, eachReadLength);
                    toStream.Flush();
                    // Keeps the write position in step with the read position.
                    toStream.Position = fromStream.Position;
                    count += readSize;
                }

                //剩余大小文件  
                int newEachLength = (int)(fromStream.Length - count);
                readSize = fromStream.Read(buffer, 0, newEachLength);
                fromStream.Flush();
                toStream.Write(buffer, 0, newEachLength);
                toStream.Flush();
            }
            else
            {
                // A file no larger than one chunk is copied in a single read and write.
                byte[] buffer = new byte[fromStream.Length];
                fromStream.Read(buffer, 0, buffer.Length);
                fromStream.Flush();
                toStream.Write(buffer, 0, buffer.Length);
                toStream.Flush();
            }
            fromStream.Close();
            toStream.Close();
            fromStream.Dispose();
            toStream.Dispose();
            return true;
        }

    }
}
