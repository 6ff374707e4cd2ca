using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DorneRen.Tests
{
    /// <summary>
    /// A site collection on this machine whose core web service answers the two operations the
    /// add-in's settings load asks (GetSettingsForNameSpace, GetAdministrationsFromCurrentUser) with
    /// the settings and administrations a test gives; every other request gets 404. It records the
    /// SOAP actions it was asked, with their request bodies.
    /// </summary>
    public sealed class CoreServiceSite : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;

        public CoreServiceSite()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            this.Url = "http://127.0.0.1:" + port + "/sites/communication";
            this.Settings = new Dictionary<string, string>();
            this.Administrations = new List<Tuple<Guid, string, string>>();
            this.Requests = new List<Tuple<string, string>>();
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.listener.Start();
            this.thread = new Thread(this.Serve) { IsBackground = true };
            this.thread.Start();
        }

        public string Url { get; private set; }

        public Dictionary<string, string> Settings { get; private set; }

        // Id, name and subject dossier uri of each administration of the current user.
        public List<Tuple<Guid, string, string>> Administrations { get; private set; }

        // SOAP action and request body of each request, in order.
        public List<Tuple<string, string>> Requests { get; private set; }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string action = (context.Request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
                string request = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (this.Requests)
                {
                    this.Requests.Add(Tuple.Create(action, request));
                }

                XElement result = this.Answer(action.Substring(action.LastIndexOf('/') + 1));
                if (result == null || !context.Request.Url.AbsolutePath.EndsWith("/Integration/CoreService.svc"))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }

                XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
                byte[] response = Encoding.UTF8.GetBytes(new XElement(soap + "Envelope", new XElement(soap + "Body", result)).ToString(SaveOptions.DisableFormatting));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(response, 0, response.Length);
                context.Response.Close();
            }
        }

        private XElement Answer(string operation)
        {
            XNamespace service = "http://tempuri.org/";
            if (operation == "GetSettingsForNameSpace")
            {
                XNamespace arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
                return new XElement(service + "GetSettingsForNameSpaceResponse",
                    new XElement(service + "GetSettingsForNameSpaceResult", new XAttribute(XNamespace.Xmlns + "a", arrays),
                        this.Settings.Select(s => new XElement(arrays + "KeyValueOfstringstring", new XElement(arrays + "Key", s.Key), new XElement(arrays + "Value", s.Value)))));
            }
            if (operation == "GetAdministrationsFromCurrentUser")
            {
                XNamespace integration = "http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration";
                return new XElement(service + "GetAdministrationsFromCurrentUserResponse",
                    new XElement(service + "GetAdministrationsFromCurrentUserResult", new XAttribute(XNamespace.Xmlns + "a", integration),
                        this.Administrations.Select(a => new XElement(integration + "Administration",
                            new XElement(integration + "Id", a.Item1), new XElement(integration + "Name", a.Item2), new XElement(integration + "SubjectDossierUri", a.Item3)))));
            }
            return null;
        }

        public void Dispose()
        {
            this.listener.Close();
        }
    }
}
