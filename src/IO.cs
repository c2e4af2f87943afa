/*
 * Writes text to a file in a logging style, creating missing directories first. The two-argument
 * overload appends and puts a dashed header with the current time from Convert.ConvDateTimeString
 * before the text. Failures come back as false rather than as exceptions.
 */
using System;
using System.IO;
using System.Text;

namespace BaseClass
{
    /// <summary>
    /// 輸入輸出函式
    /// </summary>
    public class IO
    {
        /// <summary>
        /// 將文字寫入檔案<br />
        /// 若檔案已經存在，將文字加在尾端，若檔案不存在將建立新檔。
        /// </summary>
        /// <param name="filePath">檔案路徑</param>
        /// <param name="text">文字</param>
        /// <returns>是否成功將文字寫入檔案</returns>
        public static bool WriteTextFile(string filePath, string text)
        {
            return WriteTextFile(filePath, text, FileMode.Append, true);
        }

        /// <summary>
        /// 將文字寫入檔案
        /// </summary>
        /// <param name="filePath">檔案路徑</param>
        /// <param name="text">文字</param>
        /// <param name="openMode">存取模式</param>
        /// <param name="isSeparate">是否以日期文字將不同時間寫入的文字區隔</param>
        /// <returns>是否成功將文字寫入檔案</returns>
        public static bool WriteTextFile(string filePath, string text, FileMode openMode, bool isSeparate)
        {
            try
            {
                // 建立路徑。
                string fileDirectory = System.IO.Path.GetDirectoryName(filePath);
                // A bare file name has no directory part, so creation is skipped and the file is
                // opened relative to the current directory.
                if (fileDirectory != "" && !Directory.Exists(fileDirectory))
                {
                    Directory.CreateDirectory(fileDirectory);
                }
                // 開檔寫入。
                using (FileStream fs = File.Open(filePath, openMode))
                {
                    // Encoding.Default is the system's ANSI code page on .NET Framework, so
                    // anything reading these files must use the same encoding.
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                    {
                        // 建立說明。
                        if (isSeparate)
                        {
                            sw.WriteLine("------------------------------------------------------------------");
                            sw.WriteLine("-- {0}", Convert.ConvDateTimeString(DateTime.Now));
                            sw.WriteLine("------------------------------------------------------------------");
                        }
                        // 寫入文字。
                        sw.Write(text);
                        sw.Flush();
                        sw.Close();
                    }
                    fs.Close();
                    return true;
                }
            }
            catch
            {
                // Any exception, such as a denied path, a locked file or FileMode.CreateNew on an
                // existing file, ends here as false.
                return false;
            }
        }
    }
}
