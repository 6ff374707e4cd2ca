using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace BelreLor.Tests
{
    /// <summary>
    /// A portal on this machine that answers each web-service request with the next prepared SOAP
    /// body ({url} stands for its own address) and keeps the requests it got (action and envelope).
    /// </summary>
    public sealed class FakeService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Task serving;

        public FakeService(params string[] responseBodies)
        {
            for (int attempt = 0; ; attempt++)
            {
                Url = "http://localhost:" + new Random().Next(20000, 60000);
                listener.Prefixes.Clear();
                listener.Prefixes.Add(Url + "/");
                try
                {
                    listener.Start();
                    break;
                }
                catch (HttpListenerException) when (attempt < 5)
                {
                }
            }
            serving = Task.Run(() =>
            {
                foreach (string body in responseBodies)
                {
                    HttpListenerContext context = listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        Requests.Add(context.Request.Headers["SOAPAction"] + " " + reader.ReadToEnd());
                    }
                    byte[] response = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + body.Replace("{url}", Url) + "</s:Body></s:Envelope>");
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(response, 0, response.Length);
                    context.Response.Close();
                }
            });
        }

        public string Url { get; private set; }

        public List<string> Requests { get; } = new List<string>();

        public void Dispose()
        {
            listener.Close();
        }
    }
}
