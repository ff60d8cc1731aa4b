using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FENDAVIO.Tests
{
    /// <summary>An HTTP server on 127.0.0.1 that answers each request with the handler's (status, body, content type) and logs the paths it was asked for.</summary>
    public sealed class LocalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly List<string> Requests = new List<string>();
        public readonly Uri Root;

        public LocalServer(Func<HttpListenerRequest, string, (int status, string body)> handler)
        {
            Root = new Uri($"http://127.0.0.1:{FreePort()}/");
            listener.Prefixes.Add(Root.ToString());
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    string path = Uri.UnescapeDataString(ctx.Request.Url.PathAndQuery);
                    string requestBody = new System.IO.StreamReader(ctx.Request.InputStream).ReadToEnd();
                    lock (Requests) Requests.Add(path);
                    var (status, body) = handler(ctx.Request, requestBody);
                    byte[] data = Encoding.UTF8.GetBytes(body ?? "");
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() => listener.Close();
    }
}
