using LANLALOR.CDM.Models.RPC;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

namespace CDMRPC
{
    /// <summary>
    /// Client side of the named pipe JSONActionNames.Namespace on this machine: one connection
    /// carries one JSONRequest and its JSONResponse, in the framing of Payload.WriteTo/ReadFrom.
    /// </summary>
    public class JSONActionTrigger
    {
        /// <summary>
        /// Gives the request a new Id, sends it and waits for the reply. Throws TimeoutException
        /// when the server does not connect or answer within timeoutMs, and
        /// MismatchedResponseException when the reply carries another Id.
        /// </summary>
        public JSONResponse TriggerRequest(JSONRequest request, int timeoutMs)
        {
            request.Id = Guid.NewGuid().ToString();
            return Exchange(JSONActionNames.Namespace, request, new JSONResponse(), timeoutMs);
        }

        /// <summary>
        /// Sends request (its Id already set) on pipeName and reads the reply into response, with
        /// the timeouts and the Id check of TriggerRequest.
        /// </summary>
        public static T Exchange<T>(string pipeName, Request request, T response, int timeoutMs) where T : Response
        {
            using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                pipe.Connect(timeoutMs);
                var writer = new BinaryWriter(pipe, Encoding.UTF8, true);
                request.WriteTo(writer);
                writer.Flush();

                Task reading = Task.Run(() => response.ReadFrom(new BinaryReader(pipe, Encoding.UTF8, true)));
                if (Task.WaitAny(new[] { reading }, timeoutMs) < 0)
                {
                    throw new TimeoutException("No response on pipe " + pipeName + " within " + timeoutMs + " ms");
                }
                reading.GetAwaiter().GetResult();
                if (response.Id != request.Id)
                {
                    throw new MismatchedResponseException(request.Id, response.Id);
                }
                return response;
            }
        }
    }

    /// <summary>
    /// The reply read from the pipe answers another request than the one sent.
    /// </summary>
    [Serializable]
    public class MismatchedResponseException : Exception
    {
        public MismatchedResponseException(string requestId, string responseId)
            : base("Response id " + responseId + " does not match request id " + requestId)
        {
        }

        protected MismatchedResponseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
