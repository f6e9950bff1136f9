using System.Net;
using System.Net.Http;
using System.Web.Http;
using Xunit;

namespace MelriTro.Server.Tests
{
    public class ServerTests
    {
        private static HttpResponseMessage Send(HttpServer server, HttpMethod method, string url)
        {
            using (var client = new HttpMessageInvoker(server, false))
                return client.SendAsync(new HttpRequestMessage(method, url), default(System.Threading.CancellationToken)).Result;
        }

        [Fact]
        public void UnknownRouteAnswers404AndODataServiceDocumentIsServed()
        {
            using (var server = Program.CreateServer("http://127.0.0.1:8080/svr/"))
            {
                Assert.Equal(HttpStatusCode.NotFound, Send(server, HttpMethod.Get, "http://127.0.0.1:8080/svr/api/v1/nothing").StatusCode);
                Assert.Equal(HttpStatusCode.OK, Send(server, HttpMethod.Get, "http://127.0.0.1:8080/svr/odata/v1/").StatusCode);
            }
        }
    }
}
