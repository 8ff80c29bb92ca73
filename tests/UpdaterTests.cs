/*
 * Runs the built BatchToolUpdate.exe under Mono from a temporary copy of its build output and
 * checks from outside what it leaves behind: files in the app folder, a marker written by the
 * restart program, window titles found with xdotool, and the exit code. Updates are served either
 * by the BatchToolsAPI program from zips made by Package (StartApi) or by an in-process TestServer
 * with hand-made replies (Api). Windows are driven by Return key presses and X11 close messages.
 * Parallel runs are off, since all tests share one display and key presses go to whichever window
 * has focus.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.CSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BatchToolUpdate.Tests
{
    /// <summary>
    /// 像调用程序那样运行 BatchToolUpdate.exe：输出目录的副本、Mono、MONO_IOMAP=all、测试命令的 X 显示
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Four folders above the test assembly's folder; the src and stubs build outputs are
        /// looked up from here.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets its own folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string app, marker, restart;
        readonly int port = TestServer.FreePort();
        Process api, updater;

        public UpdaterTests()
        {
            app = Path.Combine(dir, "app");
            marker = Path.Combine(dir, "restarted");
            restart = Path.Combine(dir, "restart.exe");
            Directory.CreateDirectory(app);
            // Only the top-level files of the build output are copied.
            foreach (string file in Directory.GetFiles(Path.Combine(Root, "src/bin/Debug/net48")))
            {
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            }
            // Points the copy at the port the API program will listen on; Api later rewrites this
            // for its own server.
            Config("http://127.0.0.1:" + port + "/");
            // "old" lets tests tell whether the package's a.txt, whose content is "a.txt", was
            // copied over it.
            File.WriteAllText(Path.Combine(app, "a.txt"), "old");
            // restart.exe is passed as the third argument; the marker file appearing means the
            // updater started it.
            MakeExe(restart, marker);
        }

        [Fact]
        public void NoArguments_ExitsAtOnce()
        {
            Run();
            Assert.True(updater.WaitForExit(30000));
            Assert.Equal(0, updater.ExitCode);
        }

        [Fact]
        public void UpToDate_ClosesByItself()
        {
            // 1.0.0 is not greater than the current 1.0.0, so the API program finds no newer zip
            // and answers RetCode 0.
            Package("1.0.0", "a.txt");
            StartApi();
            // Sorted so listing order doesn't matter; any file or folder added or removed changes
            // the result.
            Func<string[]> listing = () => Directory.GetFileSystemEntries(app, "*", SearchOption.AllDirectories).OrderBy(f => f).ToArray();
            string[] before = listing();
            Run("1", "1.0.0", restart);
            Assert.True(updater.WaitForExit(60000));
            Assert.Equal(0, updater.ExitCode);
            Assert.Equal(before, listing());
            Assert.False(File.Exists(marker));
        }

        [Fact]
        public void UpdateByCopy_CopiesPackageAndRestarts()
        {
            // 2.0.0 > 1.0.0, so the API program answers RetCode 1 with this zip's URL.
            Package("2.0.0", "a.txt", "sub/b.txt");
            StartApi();
            Run("1", "1.0.0", restart);
            Assert.True(Until(() => File.Exists(Path.Combine(app, "sub/b.txt"))));
            // Expects a window whose title ends in six dots while the update is under way.
            Assert.NotEmpty(Xdotool("search --name \\.\\.\\.\\.\\.\\.$"));
            Assert.True(Until(() => File.Exists(marker), true));
            Assert.True(updater.WaitForExit(30000));
            Assert.Equal(0, updater.ExitCode);
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(app, "a.txt")));
            Assert.False(File.Exists(Path.Combine(app, "update.tmp")));
            Assert.Equal(new[] { "sub" }, Directory.GetDirectories(app).Select(Path.GetFileName));
        }

        [Fact]
        public void UpdateByCopy_CopyFails_ShowsErrorAndDoesNotRestart()
        {
            Package("2.0.0", "sub/b.txt");
            File.WriteAllText(Path.Combine(app, "sub"), "");
            StartApi();
            Run("1", "1.0.0", restart);
            Assert.True(Until(() => updater.HasExited, true));
            // Gives a late restart time to write the marker before checking it is absent.
            Thread.Sleep(3000);
            Assert.False(File.Exists(marker));
        }

        [Fact]
        public void UpdateByStartUpdateExe_RunsItInsteadOfCopying()
        {
            // Package compiles StartUpdate.exe to write "started" in the app folder; the test
            // expects it run and c.txt not copied.
            Package("2.0.0", "c.txt", "StartUpdate.exe");
            StartApi();
            Run("1", "1.0.0", restart);
            Assert.True(Until(() => File.Exists(marker), true));
            Assert.True(updater.WaitForExit(30000));
            Assert.True(File.Exists(Path.Combine(app, "started")));
            Assert.False(File.Exists(Path.Combine(app, "c.txt")));
        }

        [Fact]
        public void NotAZip_CopiesNothingAndDoesNotRestart()
        {
            Directory.CreateDirectory(Path.Combine(dir, "packages/1"));
            // Served as the newer version, but the content is not a zip archive.
            File.WriteAllText(Path.Combine(dir, "packages/1/2.0.0.zip"), "不是压缩包");
            StartApi();
            Run("1", "1.0.0", restart);
            // Waits for a window titled exactly OK, then closes it with Return.
            Assert.True(Until(() => Xdotool("search --name ^OK$") != ""));
            Xdotool("key Return");
            Thread.Sleep(3000);
            Assert.False(File.Exists(marker));
            Assert.Equal("old", File.ReadAllText(Path.Combine(app, "a.txt")));
        }

        [Fact]
        public void OtherFailure_ClosesTheWindow()
        {
            using (TestServer server = Api(context => context.Response.StatusCode = 404))
            {
                Assert.True(Until(() => updater.HasExited, true));
                Assert.Equal(0, updater.ExitCode);
                Assert.False(File.Exists(marker));
            }
        }

        [Fact]
        public void Download_ShowsProgress_ClosingStopsIt()
        {
            using (TestServer server = Api(context =>
            {
                // 3 * 1024 * 1024 = 3145728 bytes are announced, matching Api's FileSize, but only
                // 1536 * 1024, half of it, are sent; the handler then blocks until the updater
                // exits, so the download stalls at 1.5M of 3.0M.
                context.Response.ContentLength64 = 3 * 1024 * 1024;
                context.Response.OutputStream.Write(new byte[1536 * 1024], 0, 1536 * 1024);
                updater.WaitForExit(60000);
            }))
            {
                Assert.True(Until(() => Xdotool("search --name ^1.5M/3.0M$") != ""));
                Assert.True(new FileInfo(Path.Combine(app, "update.tmp")).Length > 1024 * 1024);
                // Closing must end the updater while the download is still blocked in the handler.
                foreach (string window in Xdotool("search --maxdepth 1 --onlyvisible --name .*").Split('\n'))
                {
                    CloseWindow(long.Parse(window));
                }
                Assert.True(updater.WaitForExit(30000));
                Assert.Equal(0, updater.ExitCode);
                Assert.False(File.Exists(marker));
            }
        }

        /// <summary>
        /// 以本进程的服务代替更新接口：下载请求交给 download
        /// </summary>
        TestServer Api(Action<System.Net.HttpListenerContext> download)
        {
            // Declared first so the handler can read server.Url; the handler only runs for
            // requests, after the assignment.
            TestServer server = null;
            server = new TestServer(context =>
            {
                if (context.Request.HttpMethod == "POST")
                {
                    // FileSize 3145728 is 3 MiB; the download URL points back to this server,
                    // where non-POST requests go to download.
                    byte[] body = Encoding.UTF8.GetBytes("{\"RetCode\":1,\"UpdateRemark\":\"说明\",\"DownUrl\":\"" + server.Url + "pkg\",\"FileSize\":3145728}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    download(context);
                }
            });
            Config(server.Url);
            Run("1", "1.0.0", restart);
            return server;
        }

        /// <summary>
        /// 把 files 打成 packages/1/version.zip
        /// </summary>
        void Package(string version, params string[] files)
        {
            // Each file is written with its relative path as its content, e.g. sub/b.txt holds
            // "sub/b.txt".
            string content = Path.Combine(dir, "content");
            foreach (string file in files)
            {
                string path = Path.Combine(content, file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (file == "StartUpdate.exe")
                {
                    MakeExe(path, Path.Combine(app, "started"));
                }
                else
                {
                    File.WriteAllText(path, file);
                }
            }
            Directory.CreateDirectory(Path.Combine(dir, "packages/1"));
            // Recursive, so sub/b.txt is stored under sub/; a null filter takes all files.
            new FastZip().CreateZip(Path.Combine(dir, "packages/1", version + ".zip"), content, true, null);
        }

        // 启动更新接口替身，等它开始监听
        void StartApi()
        {
            api = Mono(Path.Combine(Root, "stubs/BatchToolsAPI/bin/Debug/net48/BatchToolsAPI.exe"), port.ToString(), Path.Combine(dir, "packages"));
            // The API program prints one line after its listener starts, so reading it waits until
            // requests can be served.
            api.StandardOutput.ReadLine();
        }

        void Run(params string[] args)
        {
            updater = Mono(new[] { Path.Combine(app, "BatchToolUpdate.exe") }.Concat(args).ToArray());
        }

        static Process Mono(params string[] args)
        {
            // Each argument is wrapped in quotes so paths with spaces stay whole; MONO_IOMAP=all
            // lets Mono resolve Windows-style paths with backslashes and differing letter case.
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        /// <summary>
        /// 生成一个写出 markerFile 的小程序
        /// </summary>
        static void MakeExe(string path, string markerFile)
        {
            CompilerParameters options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = path };
            // The marker path goes into a verbatim literal; the compiled program writes an empty
            // file there.
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, "class P { static void Main() { System.IO.File.WriteAllText(@\"" + markerFile + "\", \"\"); } }");
            Assert.Empty(results.Errors);
        }

        static string Xdotool(string args)
        {
            Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true });
            // Output is read to the end before waiting so a full pipe can't stall xdotool; search
            // prints one window id per line, or nothing when none match.
            string output = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return output;
        }

        /// <summary>
        /// 等到 done 成立（最多一分钟），pressReturn 时每次按回车关掉消息框
        /// </summary>
        static bool Until(Func<bool> done, bool pressReturn = false)
        {
            // Up to 120 checks 500 ms apart, about a minute; done is tested once more at the end
            // so the result reflects the final state.
            for (int i = 0; i < 120 && !done(); i++)
            {
                Thread.Sleep(500);
                if (pressReturn)
                {
                    Xdotool("key Return");
                }
            }
            return done();
        }

        // 副本的 APIUrl 指向 url
        void Config(string url)
        {
            File.WriteAllText(Path.Combine(app, "BatchToolUpdate.exe.config"), "<configuration><appSettings><add key=\"APIUrl\" value=\"" + url + "\" /></appSettings></configuration>");
        }

        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        static extern long XInternAtom(IntPtr display, string name, bool onlyIfExists);

        [DllImport("libX11.so.6")]
        static extern int XSendEvent(IntPtr display, long window, bool propagate, long mask, long[] xevent);

        [DllImport("libX11.so.6")]
        static extern int XCloseDisplay(IntPtr display);

        /// <summary>
        /// 像窗口管理器那样发 WM_DELETE_WINDOW，关闭窗口
        /// </summary>
        static void CloseWindow(long window)
        {
            IntPtr display = XOpenDisplay(null);
            // An XEvent is 24 longs; on 64-bit Linux the ClientMessage fields sit at type 0,
            // window 4, message_type 5, format 6 and data from 7.
            long[] xevent = new long[24];
            xevent[0] = 33; // ClientMessage
            xevent[4] = window;
            xevent[5] = XInternAtom(display, "WM_PROTOCOLS", false);
            xevent[6] = 32;
            xevent[7] = XInternAtom(display, "WM_DELETE_WINDOW", false);
            // An event mask of 0 delivers the event to the client that created the window.
            XSendEvent(display, window, false, 0, xevent);
            XCloseDisplay(display);
        }

        public void Dispose()
        {
            // Still-running updater and API processes are killed and awaited so the folder can be
            // deleted.
            foreach (Process p in new[] { updater, api }.Where(p => p != null && !p.HasExited))
            {
                p.Kill();
                p.WaitForExit();
            }
            Directory.Delete(dir, true);
        }
    }
}
