/*
 * Pairs an HTTP status code with the response body as text.
 */
using System.Net;

namespace FENDAVIO.Model
{
    public class HttpClientResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public string Contents { get; set; }
    }
}
