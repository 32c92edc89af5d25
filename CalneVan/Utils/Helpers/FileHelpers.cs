namespace CalneVan.Utils.Helpers
{
    public static class FileHelpers
    {
        public static void SaveStrToFile(string text, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static string GetFileToString(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// 目录下所有文件的字节数，目录不存在时为 0
        /// </summary>
        public static long GetFileSize(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return 0;
            }
            return new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }
    }
}
