/*
 * Tests the service proxy classes against a one-shot HTTP listener on the loopback address, which
 * answers a single request with a chosen status and JSON and reports back what it received. Other
 * tests check content mapping, metadata naming, key generation and submission conversion, which
 * need no network. Static BaseService fields are set here: ExpiryTicks by Serve, FinxBaseUrl by
 * two tests, and DefaultTeamspaceId is read back by one. Being static, these values carry over
 * from test to test. Where a test awaits Seen, it checks the exact request sent as well as the
 * service's result or exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Talberen.Core.FinxServiceProxy.Exception;
using Talberen.Core.FinxServiceProxy.Services;
using Talberen.Studio.Central.FinxHelper.Services;
using Xunit;

namespace Talberen.Core.FinxServiceProxy.Tests
{
    public class FinxServiceProxyTests
    {
        /// <summary>Answers one request on 127.0.0.1 and returns "VERB path body" of what came in.</summary>
        private static (string Url, Task<string> Seen) Serve(int status, string json)
        {
            // HttpListener cannot take port 0, so a TcpListener bound to port 0 lets the OS pick a
            // free port, which is read and then released for the HttpListener to claim.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Waits for exactly one request, reads its body, answers with the given status and
            // JSON, then stops the listener.
            var seen = Task.Run(() =>
            {
                var ctx = listener.GetContext();
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                var bytes = Encoding.UTF8.GetBytes(json);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
                listener.Stop();
                // A request with no body leaves a trailing space after the path, which is why the
                // GET expectation below ends in a space.
                return $"{ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath} {body}";
            });
            // Set on every Serve call to an hour after now, before any service gets the returned
            // URL.
            BaseService.ExpiryTicks = DateTime.UtcNow.AddHours(1).Ticks;
            return ($"http://127.0.0.1:{port}", seen);
        }

        [Fact]
        public async Task TeamspacesAreReadAndFilteredForStudio()
        {
            var (url, seen) = Serve(200, "{\"UserId\":\"u1\",\"TeamspaceId\":\"t1\",\"TeamspaceIdList\":[" +
                "{\"TeamspaceId\":\"t1\",\"Name\":\"Mine\",\"Type\":1},{\"TeamspaceId\":\"t2\",\"Name\":\"App\",\"Type\":2}]}");

            // The answer lists t1 of Type 1 and t2 of Type 2; the test expects only t1 ("Mine") to
            // pass the Studio filter and the top-level TeamspaceId to become the shared default.
            var result = new TeamSpaceService(url).Get(null, "Studio").ToList();

            Assert.Equal("GET /svr/api/v1/ug/teamspaces/MyTeamspaces ", await seen);
            Assert.Equal("Mine", Assert.Single(result).Name);
            Assert.Equal("t1", BaseService.DefaultTeamspaceId);
        }

        [Fact]
        public void ServerErrorBecomesServerException()
        {
            var (url, seen) = Serve(500, "{}");
            Assert.Throws<ServerException>(() => new TeamSpaceService(url).Get(null, "Studio"));
        }

        [Fact]
        public async Task LicenceCheckoutIsRefused()
        {
            var (url, seen) = Serve(200, "[{\"IsValid\":false,\"ResponseCode\":\"NO_VALID_LICENSE_FOUND\"}]");
            var body = new Dictionary<string, string> { ["ProductFamily"] = "Studio", ["MachineSignature"] = "sig", ["IPAddress"] = "127.0.0.1", ["ClientVersion"] = "1.0" };

            // Assert.Throws matches the exact type, so the refusal must be a plain
            // System.Exception, not a subclass of it.
            var ex = Assert.Throws<System.Exception>(() => new LicenseService(url, "t1").Checkout(url, "t1", body));

            Assert.Contains("could not be validated", ex.Message);
            // The dictionary's keys appear in the posted JSON in the order they were added.
            Assert.Equal("POST /svr/api/v1/ug/license/checkout {\"ProductFamily\":\"Studio\",\"MachineSignature\":\"sig\",\"IPAddress\":\"127.0.0.1\",\"ClientVersion\":\"1.0\"}", await seen);
        }

        [Fact]
        public void DataDictionaryContentIsSet()
        {
            var content = new SetFileContent();
            content.GetObjects("{\"SAPClient\":\"800\",\"SAPSystemID\":\"PRD\",\"Title\":\"dd\",\"Version\":\"1.0\",\"DictionaryType\":\"T\",\"FileContent\":\"QQ==\"}");
            var fileContent = new Dictionary<string, object>();

            // GetObjects must run first to load the JSON; for the DataDictionary type, SAPClient
            // is copied as is, Version lands under _UIVersionString and FileContent under FILE.
            content.SetFileContents(fileContent, "lib", "g1", "DataDictionary", null, new Dictionary<string, string>());

            Assert.Equal("800", fileContent["SAPClient"]);
            Assert.Equal("1.0", fileContent["_UIVersionString"]);
            Assert.Equal("QQ==", fileContent["FILE"]);
        }

        [Fact]
        public void TeamspaceAnswerWithoutListGivesNoTeamspaces()
        {
            var (url, seen) = Serve(200, "{\"UserId\":\"u1\",\"TeamspaceId\":\"t1\"}");
            // An answer without TeamspaceIdList yields an empty sequence rather than an exception.
            Assert.Empty(new TeamSpaceService(url).Get(null, "Studio"));
        }

        [Fact]
        public void FileCheckRefusedByServerIsReportedNotTakenAsMissing()
        {
            var (url, seen) = Serve(401, "{}");
            // CheckFileByNameService takes no URL in its constructor, so the shared base URL is
            // set to the listener.
            BaseService.FinxBaseUrl = url;
            // A 401 answer must surface as ClientException, not as a result saying the file is
            // absent.
            Assert.Throws<ClientException>(() => new CheckFileByNameService("datafiles").GetbyId(new[] { "lib", "data.xlsx", "sol" }));
        }

        [Fact]
        public void RoiLogPostToUnreachableServerReturnsFalse()
        {
            // The port is freed right after it is chosen, so nothing listens there and the
            // connection is refused.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            BaseService.FinxBaseUrl = $"http://127.0.0.1:{port}";
            BaseService.ExpiryTicks = DateTime.UtcNow.AddHours(1).Ticks;
            // Post's task must end with false on a failed connection; a faulted task would make
            // Result throw instead.
            Assert.False(new ROILogsSyncService().Post("[]", "TransactionLog").Result);
        }

        [Fact]
        public void ScriptContentWithBadBlobIsReported()
        {
            var content = new SetFileContent();
            content.GetObjects("{\"ScriptFileBlob\":{\"FileContent\":\"not base64!\"}}");
            // "not base64!" is not valid Base64, so for the scripts type the decoding
            // FormatException reaches the caller.
            Assert.Throws<FormatException>(() => content.SetFileContents(new Dictionary<string, object>(), "lib", "g1", "scripts", null, new Dictionary<string, string>()));
        }

        [Fact]
        public void MultipleScriptMetaInfoTakesAFileNameWithAmpersandAndComma()
        {
            var doc = new Talberen.Core.FinxServiceProxy.Data.SAPDownload.SapDownloadMultipleScriptDoc { FileName = "Q&A, v2.Qsq" };
            // Traced: "Q&A, v2.Qsq" loses its extension, and the ampersand, the comma and the
            // space each become _x0020_, giving Q_x0020_A_x0020__x0020_v2 after the
            // ShuttleFiles_Multi prefix.
            Assert.Equal("ShuttleFiles_MultiQ_x0020_A_x0020__x0020_v2", doc.GetMetaInfo().Name.LocalName);
        }

        [Fact]
        public void GeneratedAesKeysKeepTheirBytesThroughAscii()
        {
            // A byte that ASCII cannot hold turns into '?': in 8 keys of 32 random bytes, about two '?' are by chance.
            string keys = string.Concat(Enumerable.Range(0, 8).Select(i => new BaseService().GenerateAESKey().Key));
            // Eight keys of 32 characters each give 256.
            Assert.Equal(256, keys.Length);
            // The bound of 32 sits far above the chance count, so only a systematic loss of bytes
            // fails it.
            Assert.True(keys.Count(c => c == '?') < 32);
        }

        [Fact]
        public void EachMetaInfoOfAMultipleScriptBatchGetsItsOwnScriptType()
        {
            // Each title ends with its script type in parentheses.
            var documents = new[] { "Orders(Link)", "Vendors(Multi)" }.Select(d => (Talberen.Core.FinxServiceProxy.Data.Models.Document)new Talberen.Core.FinxServiceProxy.Data.SAPUpload.TxMetaInfoDocument
                { Title = d, FileDestination = d, StoreRefId = Guid.NewGuid().ToString(), DataReviewProcess = "None" }).ToList();
            var controller = new Talberen.Core.FinxServiceProxy.Data.UtilityClasses.SubmissionModel.SubmissionModelConverterController();

            // The out results are dropped; the test reads the converted model from
            // controller.dataModel.
            controller.CreateJsonForDocuments(documents, out _, out _, out _, out _);

            // The order follows the documents: Orders(Link), then Vendors(Multi).
            Assert.Equal(new[] { "Link", "Multi" }, controller.dataModel.ScriptInfo.Select(x => x.MultipleScriptType.ToString()));
        }
    }
}
