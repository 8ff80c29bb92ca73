/*
 * Sends a text body, encoded as UTF-8, to a URL with the caller's method and content type, and
 * reads the whole reply back as UTF-8 text. Every failure, from creating the request to reading
 * the answer, is caught and returned as RetCode 0 with the exception message, so callers test
 * RetCode instead of catching.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace BELDATIX.Common
{
    /// <summary>
    /// 网络请求
    /// </summary>
    public class NetWork
    {
        /// <summary>
        /// 发送请求，出错时不抛异常
        /// </summary>
        /// <param name="param">请求内容</param>
        /// <param name="url">地址</param>
        /// <param name="method">请求方式</param>
        /// <param name="contentType">内容类型</param>
        /// <returns>RetCode 为 1 时 RetValue 是返回内容，否则是错误信息</returns>
        public static NetWorkReturn Post(string param, string url, string method, string contentType)
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = method;
                request.ContentType = contentType;
                byte[] data = Encoding.UTF8.GetBytes(param);
                // The body is written and its stream closed before GetResponse; with method GET
                // this call throws, which ends as RetCode 0.
                using (Stream rs = request.GetRequestStream())
                {
                    rs.Write(data, 0, data.Length);
                }

                // A non-success HTTP status makes GetResponse throw a WebException, so only
                // successful replies reach RetCode 1.
                using (WebResponse response = request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return new NetWorkReturn() { RetCode = 1, RetValue = sr.ReadToEnd() };
                }
            }
            catch (Exception ex)
            {
                return new NetWorkReturn() { RetCode = 0, RetValue = ex.Message };
            }
        }
    }

    /// <summary>
    /// 请求结果
    /// </summary>
    public class NetWorkReturn
    {
        /// <summary>
        /// 1：成功
        /// </summary>
        public int RetCode { get; set; }

        /// <summary>
        /// 返回内容或错误信息
        /// </summary>
        public string RetValue { get; set; }
    }
}
