using System.Net;
using System.Net.Http;
using System.Web.Http;
using Xunit;

namespace MelriTro.Server.Tests
{
    public class ServerTests
    {
        static ServerTests()
        {
            // No FinX database here: the model-validation rules the start would read from it are given in memory.
            if (MelriTro.SharedInfra.Validators.DataModelValidator.datamodelvalidator.Count == 0)
                MelriTro.SharedInfra.Validators.DataModelValidator.datamodelvalidator.Add(new MelriTro.DAL.DataModelValidation { ApiName = "", Value = "[]" });
        }

        private static HttpResponseMessage Send(HttpServer server, HttpMethod method, string path)
        {
            using (var client = new HttpMessageInvoker(server, false))
                return client.SendAsync(new HttpRequestMessage(method, "http://127.0.0.1:8080/svr/" + path), default(System.Threading.CancellationToken)).Result;
        }

        [Fact]
        public void UnknownRouteIs404UnsignedCallIsRefusedAndTheODataModelHoldsTheModules()
        {
            using (var server = Program.CreateServer("http://127.0.0.1:8080/svr/"))
            {
                Assert.Equal(HttpStatusCode.NotFound, Send(server, HttpMethod.Get, "api/v1/nothing").StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, Send(server, HttpMethod.Get, "api/v1/masterdata/timezones").StatusCode);
                var metadata = Send(server, HttpMethod.Get, "odata/v1/$metadata");
                Assert.Equal(HttpStatusCode.OK, metadata.StatusCode);
                string model = metadata.Content.ReadAsStringAsync().Result;
                Assert.Contains("EntitySet Name=\"OdataUG\"", model);
                Assert.Contains("EntitySet Name=\"LibraryOdata\"", model);
                Assert.Contains("EntitySet Name=\"OdataWF\"", model);
            }
        }

        [Fact]
        public void ControllerAnswersWithTheRequestQueryThroughTheHost()
        {
            using (var server = Program.CreateServer("http://127.0.0.1:8080/svr/"))
            {
                var answer = Send(server, HttpMethod.Get, "api/v1/ug/hostdetails?HostName=node1");
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                Assert.Equal("{\"HostName\":\"node1\",\"AuthType\":0}", answer.Content.ReadAsStringAsync().Result);
            }
        }
    
        [Fact]
        public void HostServesTheStartOverHttp()
        {
            string address = "http://127.0.0.1:18473/svr/";
            new System.Threading.Thread(() => Program.Main(new[] { address })) { IsBackground = true }.Start();
            using (var client = new HttpClient())
            {
                for (int i = 0; ; i++)
                {
                    try
                    {
                        var answer = client.GetAsync(address + "api/v1/ug/hostdetails?HostName=web1").Result;
                        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                        Assert.Equal("{\"HostName\":\"web1\",\"AuthType\":0}", answer.Content.ReadAsStringAsync().Result);
                        return;
                    }
                    catch (System.AggregateException) when (i < 50)
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                }
            }
        }
    }
}
