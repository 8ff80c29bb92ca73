/*
 * Extracts a zip archive with its folder structure, empty folders included, into a target folder
 * and reports success as a bool; any exception, such as a corrupt archive or wrong password, gives
 * false.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;

namespace BELDATIX.Common
{
    /// <summary>
    /// 压缩包
    /// </summary>
    public class ZIP
    {
        /// <summary>
        /// 解压文件（含目录）
        /// </summary>
        /// <param name="zipFile">压缩包</param>
        /// <param name="targetDir">解压目录</param>
        /// <param name="password">密码，空为无密码</param>
        /// <returns>是否成功</returns>
        public static bool unZipFile(string zipFile, string targetDir, string password)
        {
            try
            {
                FastZip fastZip = new FastZip() { CreateEmptyDirectories = true };
                if (!string.IsNullOrEmpty(password))
                {
                    fastZip.Password = password;
                }
                // A null file filter extracts every entry.
                fastZip.ExtractZip(zipFile, targetDir, null);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
