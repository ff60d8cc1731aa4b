using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using CDMRPC;
using LANLALOR.CDM.Models.RPC;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANLALOR.CDM.ShellExtension.Tests
{
    public class JSONActionTriggerTests
    {
        /// <summary>
        /// Serves one request on the product's pipe: answers with the given id, or echoes the
        /// request's id when it is null, and returns the request it read.
        /// </summary>
        internal static Task<JSONRequest> ServeOnce(string answerId, JObject body)
        {
            var server = new NamedPipeServerStream(JSONActionNames.Namespace, PipeDirection.InOut, 1);
            return Task.Run(() =>
            {
                using (server)
                {
                    server.WaitForConnection();
                    var request = new JSONRequest();
                    request.ReadFrom(new BinaryReader(server));
                    var writer = new BinaryWriter(server);
                    new JSONResponse { Id = answerId ?? request.Id, ResponseBody = body }.WriteTo(writer);
                    writer.Flush();
                    return request;
                }
            });
        }

        [Fact]
        public async Task SendsTheRequestWithAnIdAndReturnsTheReply()
        {
            var served = ServeOnce(null, JObject.FromObject(new ResponseMoveItem(true)));
            var request = new JSONRequest { RequestType = RequestType.MoveItem, RequestBody = JObject.FromObject(new RequestMoveItem { SourcePath = "/tmp/a.txt" }) };

            JSONResponse response = new JSONActionTrigger().TriggerRequest(request, 5000);

            Assert.True(response.ResponseBody.ToObject<ResponseMoveItem>().MoveActioned);
            JSONRequest received = await served;
            Assert.False(string.IsNullOrEmpty(received.Id));
            Assert.Equal(request.Id, received.Id);
            Assert.Equal(RequestType.MoveItem, received.RequestType);
            Assert.Equal("/tmp/a.txt", received.RequestBody.ToObject<RequestMoveItem>().SourcePath);
        }

        [Fact]
        public async Task ThrowsWhenTheReplyCarriesAnotherId()
        {
            var served = ServeOnce("another", new JObject());

            Assert.Throws<MismatchedResponseException>(() => new JSONActionTrigger().TriggerRequest(new JSONRequest { RequestType = RequestType.ShellDetection }, 5000));
            await served;
        }
    }
}
