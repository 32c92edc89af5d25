using System;
using System.Collections.Generic;
using System.IO;
using ZXCommonUtils.Log;

namespace ZXCommonUtils.FileHelper
{
    public enum CopyOption
    {
        None, 
        //如果文件不存在就拷贝文件
        CopyIfNotExist,
        //如果文件不存在或文件不相同就覆盖文件
        CopyIfFileDiff
    }

    public class ZXFile
    {
        public static bool FileCompare(string file1, string file2)
        {
            if( file1 == file2)
            {
                return true;
            }
            if (!System.IO.File.Exists(file1) || !System.IO.File.Exists(file2))
            {
                return false;
            }
            var content1 = System.IO.File.ReadAllText(file1);
            var content2 = System.IO.File.ReadAllText(file2);
            return content1.Equals(content2);
        }
           
        public static void CopySrcFilesToDestFolder(IEnumerable<string> srcFiles, string srcFolder, string destFolder, CopyOption option)
        {
            try
            {
                if (srcFiles == null) return;
                foreach (var file in srcFiles)
                {
                    if (!Directory.Exists(srcFolder))
                    {
                        return;
                    }

                    if (!Directory.Exists(destFolder))
                    {
                        Directory.CreateDirectory(destFolder);
                    }

                    DirectoryInfo srcFolderInfo = new DirectoryInfo(srcFolder);
                    string srcFolderPath = srcFolderInfo.FullName;
                    FileInfo srcFileInfo = new FileInfo(file);
                    string srcFilePath = srcFileInfo.FullName;
                    string relativePath = srcFilePath.Replace(srcFolderPath, "");
                    string destFilePath = destFolder + relativePath;

                    switch (option)
                    {
                        case CopyOption.CopyIfNotExist:
                            if (!System.IO.File.Exists(destFilePath))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(destFilePath)); //目录不存在就创建
                                System.IO.File.Copy(file, destFilePath);
                            }
                            break;
                        case CopyOption.CopyIfFileDiff:
                            if (!FileCompare(file, destFilePath))
                            {
                                if (System.IO.File.Exists(destFilePath))
                                {
                                    System.IO.File.Delete(destFilePath);
                                }
                                //判断文件目录是否存在，不存在就创建
                                String folderPath = Path.GetDirectoryName(destFilePath);
                                if (!Directory.Exists(folderPath))
                                {
                                    Directory.CreateDirectory(folderPath);
                                }
                                System.IO.File.Copy(file, destFilePath);
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                ZXConsole.Error("CopySrcFilesToDestFolder Exception :" + e.Message);
            }
        }
    }
}
