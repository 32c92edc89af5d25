using System;
using System.IO;
using ZXCommonUtils.Log;

namespace ZXCommonUtils.File
{
    public class ZXDirectory
    {
        public static int CopyFolder(string sourceFolder, string destFolder)
        {
            try
            {
                //如果目标路径不存在,则创建目标路径
                if (!Directory.Exists(destFolder))
                {
                    Directory.CreateDirectory(destFolder);
                }

                //得到原文件根目录下的所有文件
                string[] files = Directory.GetFiles(sourceFolder);
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(destFolder, name);
                    System.IO.File.Copy(file, dest);//复制文件
                }

                //得到原文件根目录下的所有文件夹
                string[] folders = Directory.GetDirectories(sourceFolder);
                foreach (string folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destFolder, name);
                    if (CopyFolder(folder, dest) == 0)//构建目标路径,递归复制文件
                    {
                        return 0;
                    }
                }

                return 1;
            }
            catch (Exception e)
            {
                ZXConsole.Error("CopyFolder Exception:" + e.Message);
                return 0;
            }
        }
    }
}
