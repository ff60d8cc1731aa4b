/*
 * Pairs an HTTP status code with the response body as text.
 */
using System.Net;

namespace LANLALOR.CDM.Models
{
    public class HttpClientResponse
    {
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public string Contents { get; set; }
    }
}
