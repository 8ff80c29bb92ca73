// 更新接口 BatchToolsAPI 的替身（stand-in）：真正的更新服务器在此不可得。
// 用法：BatchToolsAPI.exe <端口> <更新包目录>，更新包放在 <更新包目录>/<SoftwareTypeId>/<版本号>.zip，
// 更新说明放在同目录的 <版本号>.txt。只做更新程序调用的两件事：查询更新（POST）和下载更新包（GET）。
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using BatchToolsAPI.Dto;

namespace BatchToolsAPI
{
    class Program
    {
        static void Main(string[] args)
        {
            string prefix = "http://127.0.0.1:" + args[0] + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("BatchToolsAPI 替身已启动：" + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context, prefix, args[1]);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// 处理一个请求
        /// </summary>
        static void Handle(HttpListenerContext context, string prefix, string root)
        {
            byte[] body;
            if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/" + APIAddress.GetUpdate)
            {
                CheckUpdate_Param param = JsonConvert.DeserializeObject<CheckUpdate_Param>(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                GetUpdate_Return ret = new GetUpdate_Return() { RetCode = 0 };
                string dir = Path.Combine(root, param.SoftwareTypeId.ToString());
                Version newest = new Version(param.VersionsNumber);
                Version version;
                foreach (string file in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.zip") : new string[0])
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (Version.TryParse(name, out version) && version > newest)
                    {
                        newest = version;
                        string remark = Path.Combine(dir, name + ".txt");
                        ret = new GetUpdate_Return()
                        {
                            RetCode = 1,
                            UpdateRemark = File.Exists(remark) ? File.ReadAllText(remark) : "",
                            DownUrl = prefix + param.SoftwareTypeId + "/" + name + ".zip",
                            FileSize = new FileInfo(file).Length
                        };
                    }
                }
                body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ret));
                context.Response.ContentType = "application/json";
            }
            else
            {
                string file = Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
                if (context.Request.HttpMethod != "GET" || !File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                body = File.ReadAllBytes(file);
            }
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
