/*
 * Tests NetWork.Post against a live local server and against a port with nothing listening,
 * checking that a successful call carries body, content type and answer intact and that a failure
 * is reported rather than thrown.
 */
using System.IO;
using System.Text;
using BELDATIX.Common;
using Xunit;

namespace BatchToolUpdate.Tests
{
    public class NetWorkTests
    {
        [Fact]
        public void Post_SendsBodyAndContentType_ReturnsAnswer()
        {
            using (TestServer server = new TestServer(context =>
            {
                // Content type and body are echoed joined by "|", so one string comparison checks
                // both, Chinese key included.
                string echo = context.Request.ContentType + "|" + new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] body = Encoding.UTF8.GetBytes(echo);
                context.Response.OutputStream.Write(body, 0, body.Length);
            }))
            {
                var ret = NetWork.Post("{\"版本\":\"1.0\"}", server.Url + "api", "POST", "application/json");
                Assert.Equal(1, ret.RetCode);
                Assert.Equal("application/json|{\"版本\":\"1.0\"}", ret.RetValue);
            }
        }

        [Fact]
        public void Post_NothingListening_ReturnsFailureWithoutThrowing()
        {
            var ret = NetWork.Post("{}", "http://127.0.0.1:" + TestServer.FreePort() + "/api", "POST", "application/json");
            Assert.NotEqual(1, ret.RetCode);
        }
    }
}
