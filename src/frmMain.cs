/*
 * Checks for and installs an update for the program named at startup, running the work on a worker
 * thread so the form stays responsive. After a successful POST of the software type id and version
 * to the update API, the worker shows the update notes and streams the package to update.tmp in
 * the startup folder while updating the progress bar and label. It then unzips the package into a
 * fresh folder and either runs a bundled StartUpdate.exe or copies the unpacked tree over the
 * startup folder. Finally it cleans up and relaunches the program at CurrProgramPath. The worker
 * and the closing handler share only the bStop flag, and closing the form ends the whole process.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Diagnostics;
using Newtonsoft.Json;
using BELDATIX.Common;

namespace BatchToolUpdate
{
    public partial class frmMain : Form
    {
        #region 参数

        //进度条是否停止
        private bool bStop = false;

        #endregion

        public frmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Validates the startup values and then starts the worker, returning at once so the form
        /// can show while the check runs.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            // A zero type id or an empty version or program path leaves nothing to check or
            // relaunch, so the process exits with code 0 before any network call.
            if (Program.SoftwareTypeId == 0 || string.IsNullOrEmpty(Program.VersionsNumber) || string.IsNullOrEmpty(Program.CurrProgramPath))
            {
                this.Close();
                Environment.Exit(0);
                return;
            }

            // The thread is not marked as background. Any exception inside it lands in the outer
            // catch, which shows an error message and closes the form.
            Thread thread = new Thread(() =>
            {
                try
                {
                    // Only an outer RetCode of 1 lets RetValue be parsed as the API reply; any
                    // other code skips straight to closing the form.
                    var ret = NetWork.Post(JsonConvert.SerializeObject(new BatchToolsAPI.Dto.CheckUpdate_Param() { SoftwareTypeId = Program.SoftwareTypeId, VersionsNumber = Program.VersionsNumber }), Program.APIUrl + BatchToolsAPI.Dto.APIAddress.GetUpdate, "POST", "application/json");
                    if (ret.RetCode == 1)
                    {
                        //接口
                        BatchToolsAPI.Dto.GetUpdate_Return apiRet = JsonConvert.DeserializeObject<BatchToolsAPI.Dto.GetUpdate_Return>(ret.RetValue);
                        // The API's own code must also be 1 to start an update; otherwise the form
                        // closes with nothing installed.
                        if (apiRet.RetCode == 1)
                        {
                            //开始更新
                            this.Invoke(new MethodInvoker(() =>
                            {
                                if (this.IsHandleCreated)
                                {
                                    txt_UpdateLog.Text = apiRet.UpdateRemark;
                                }
                            }));

                            // Reset before the loop so that only a close during this download can
                            // stop it.
                            bStop = false;//将停止释放取消
                            int bufferSize = 4096;//缓冲区大小
                            // Fixed package name in the startup folder, so any file left there by
                            // an earlier run is deleted first.
                            string filePath = Path.Combine(Application.StartupPath, "update.tmp");
                            // A GUID with hyphens removed and lower-cased gives a 32-character
                            // folder name that differs on every run.
                            string tempPath = Path.Combine(Application.StartupPath, Guid.NewGuid().ToString().Replace("-", "").ToLower());//解压目录
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }

                            HttpWebRequest request = WebRequest.Create(apiRet.DownUrl) as HttpWebRequest;
                            HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                            Stream ns = response.GetResponseStream();

                            Stream fs = new FileStream(filePath, FileMode.Create);
                            byte[] fileContent = new byte[bufferSize];

                            long currSize = 0;

                            if (this.IsHandleCreated)
                            {
                                this.Invoke(new MethodInvoker(() =>
                                {
                                    pb_Update.Minimum = 0;
                                    // FileSize is treated as bytes, the same unit the loop adds to
                                    // currSize, so the bar fills as the bytes arrive.
                                    pb_Update.Maximum = (int)apiRet.FileSize;
                                    pb_Update.Value = 0;
                                }));
                            }

                            // Read returns 0 at the end of the stream, and each pass writes only
                            // the count actually read, which may be less than 4096.
                            int offset = ns.Read(fileContent, 0, fileContent.Length);
                            // bStop is tested once per chunk; the closing handler sets it.
                            while (offset > 0 && !bStop)
                            {
                                fs.Write(fileContent, 0, offset);
                                currSize += offset;

                                if (this.IsHandleCreated)
                                {
                                    this.Invoke(new MethodInvoker(() =>
                                    {
                                        pb_Update.Value = (int)currSize;
                                        // Shown in megabytes with one decimal, e.g. currSize
                                        // 1572864 and FileSize 5242880 give "1.5M/5.0M".
                                        lbl_Progess.Text = (currSize / 1024.0 / 1024.0).ToString("0.0") + "M/" + (apiRet.FileSize / 1024.0 / 1024.0).ToString("0.0") + "M";
                                    }));
                                }

                                offset = ns.Read(fileContent, 0, fileContent.Length);
                            }

                            // The file is closed before unzipping so its contents are fully
                            // written to disk.
                            fs.Close();
                            ns.Close();

                            this.Invoke(new MethodInvoker(() =>
                            {
                                if (this.IsHandleCreated)
                                {
                                    lbl_Info.Text = "更新中......";
                                }
                            }));

                            //更新
                            if (!Directory.Exists(tempPath))
                            {
                                Directory.CreateDirectory(tempPath);
                            }

                            //解压文件
                            if (!ZIP.unZipFile(filePath, tempPath, ""))
                            {
                                // When the unzip fails, the temp folder and package are removed
                                // and the form is closed, which exits the process through the
                                // closing handler.
                                MessageBox.Show("更新包解压出错");
                                Directory.Delete(tempPath, true);
                                File.Delete(filePath);
                                this.Invoke(new MethodInvoker(() => this.Close()));
                                return;
                            }

                            //判断是否存在更新文件 没有直接复制
                            if (File.Exists(Path.Combine(tempPath, "StartUpdate.exe")))
                            {
                                Process p = new Process();
                                p.StartInfo.UseShellExecute = true;
                                p.StartInfo.RedirectStandardOutput = false;
                                p.StartInfo.FileName = Path.Combine(tempPath, "StartUpdate.exe");
                                p.StartInfo.CreateNoWindow = true;
                                p.Start();
                                // Waits at most 2 minutes (120000 ms) for the bundled installer,
                                // then continues with cleanup whether or not it has finished.
                                p.WaitForExit(2 * 60 * 1000);
                            }
                            else
                            {
                                // Without an installer, the unpacked files overwrite those in the
                                // startup folder; a false result is turned into an exception so
                                // the outer catch reports the error.
                                if (!CopyDirectory(tempPath, Application.StartupPath, true))
                                {
                                    throw new IOException("更新文件复制出错");
                                }
                            }

                            //删除
                            try
                            {
                                //删除文件
                                Directory.Delete(tempPath, true);
                                // Cleanup errors are swallowed so that the update is still
                                // reported as complete.
                                File.Delete(filePath);
                            }
                            catch (Exception)
                            { }

                            MessageBox.Show("更新完成");

                            //重启
                            Process p2 = new Process();
                            p2.StartInfo.UseShellExecute = true;
                            p2.StartInfo.RedirectStandardOutput = false;
                            // Starts the program path given at startup; the close that follows
                            // exits this process.
                            p2.StartInfo.FileName = Program.CurrProgramPath;
                            p2.StartInfo.CreateNoWindow = true;
                            p2.Start();
                        }
                    }
                    // Reached after an update and also when the request or API code was not 1.
                    this.Invoke(new MethodInvoker(() =>
                    {
                        if (this.IsHandleCreated)
                        {
                            this.Close();
                        }
                    }));
                }
                catch (Exception)
                {
                    // The message box is shown from the worker thread, and the form is closed
                    // afterwards on the UI thread.
                    MessageBox.Show("更新出错");
                    this.Invoke(new MethodInvoker(() =>
                    {
                        if (this.IsHandleCreated)
                        {
                            this.Close();
                        }
                    }));
                };
            }) { Name = "更新线程" };
            thread.Start();
        }

        /// <summary>
        /// 复制目录
        /// </summary>
        /// <param name="SourcePath">原始路径</param>
        /// <param name="DestinationPath">目标路径</param>
        /// <param name="overwriteexisting">是否直接覆写</param>
        public bool CopyDirectory(string SourcePath, string DestinationPath, bool overwriteexisting)
        {
            // Copies SourcePath recursively into DestinationPath and returns false if any copy at
            // any depth threw.
            bool ret = true;
            try
            {
                // A trailing backslash lets names be appended by plain concatenation, e.g. "C:\a"
                // becomes "C:\a\" and x.dll goes to "C:\a\x.dll".
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";

                // A missing source copies nothing and still returns true.
                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                        Directory.CreateDirectory(DestinationPath);

                    foreach (string fls in Directory.GetFiles(SourcePath))
                    {
                        FileInfo flinfo = new FileInfo(fls);
                        // With overwrite off, an existing target file throws, and the catch
                        // returns false for this level.
                        flinfo.CopyTo(DestinationPath + flinfo.Name, overwriteexisting);
                    }
                    foreach (string drs in Directory.GetDirectories(SourcePath))
                    {
                        DirectoryInfo drinfo = new DirectoryInfo(drs);
                        // A failed subfolder marks the result false, but its sibling folders are
                        // still copied.
                        if (CopyDirectory(drs, DestinationPath + drinfo.Name, overwriteexisting) == false)
                            ret = false;
                    }
                }
            }
            catch (Exception)
            {
                // An exception at this level stops the remaining files and folders here from being
                // copied.
                ret = false;
            }

            return ret;
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Environment.Exit ends the whole process, including the worker thread, so any
                // close of the form ends the program.
                bStop = true;
                Environment.Exit(0);
            }
            catch (Exception)
            { }
        }
    }
}
