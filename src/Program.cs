/*
 * Entry point: reads the software type ID, current version and restart path from three positional
 * arguments into static fields, takes the API URL from the app config, then runs frmMain.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace BatchToolUpdate
{
    static class Program
    {
        /// <summary>
        /// 软件类型ID
        /// </summary>
        public static int SoftwareTypeId;

        /// <summary>
        /// 当前版本号
        /// </summary>
        public static string VersionsNumber;

        /// <summary>
        /// 更新后重新启动的程序路径
        /// </summary>
        public static string CurrProgramPath;

        /// <summary>
        /// 更新接口地址
        /// </summary>
        public static string APIUrl = ConfigurationManager.AppSettings["APIUrl"];

        /// <summary>
        /// 应用程序的主入口点。参数：软件类型ID 版本号 程序路径
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // With fewer than three arguments all three fields keep their defaults, 0 and null,
            // and the form still opens.
            if (args.Length >= 3)
            {
                // A non-numeric first argument leaves SoftwareTypeId at 0.
                int.TryParse(args[0], out SoftwareTypeId);
                VersionsNumber = args[1];
                CurrProgramPath = args[2];
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
