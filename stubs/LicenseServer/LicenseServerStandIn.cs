// Stand-in for the W-Pferd licence activation server (not available here). It answers every
// "activate" and "check" request of GarriNia.Port.License with "refused": no key is ever confirmed.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace GarriNia.Stubs
{
    public sealed class LicenseServerStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>Listens on a free port of this machine, e.g. http://localhost:50123/license/.</summary>
        public LicenseServerStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Address = $"http://localhost:{port}/license/";
            _listener.Prefixes.Add(Address);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public string Address { get; }

        /// <summary>Number of requests answered.</summary>
        public int Requests { get; private set; }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }

                Requests++;
                byte[] answer = Encoding.UTF8.GetBytes("refused");
                context.Response.ContentType = "text/plain";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
