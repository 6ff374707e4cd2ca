// Stand-in for the product's web services (a server that is not in the repo): WCF hosts on
// 127.0.0.1 that serve each service contract at {site}{IntegrationUrl}/{Name}Service.svc, the
// addresses WebClient and the back end compose, for the server root and for each site collection
// of the Store; over http, or https with the certificate Mono's HttpListener keeps for the port
// ({ApplicationData}/.mono/httplistener/{port}.cer and .pvk).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Welrero.CommunicationCentre;
using Welrero.CommunicationCentre.WebClients.CoreServiceWS;
using Welrero.CommunicationCentre.WebClients.DistributionServiceWS;
using Welrero.CommunicationCentre.WebClients.WccLoggingService;

namespace WebServicesStandIn
{
    public sealed class ServiceStandIn : IDisposable
    {
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();
        private readonly bool https;

        /// <param name="port">The port on 127.0.0.1 to serve on.</param>
        /// <param name="siteCollectionPaths">The site collections to serve, as paths on the server (e.g. "/sites/members").</param>
        public ServiceStandIn(int port, params string[] siteCollectionPaths)
            : this(false, port, siteCollectionPaths)
        {
        }

        /// <param name="https">Serve over https instead of http.</param>
        public ServiceStandIn(bool https, int port, params string[] siteCollectionPaths)
        {
            this.https = https;
            ServerUrl = (https ? "https" : "http") + "://127.0.0.1:" + port;
            var sites = new List<string> { ServerUrl };
            foreach (string path in siteCollectionPaths)
            {
                string siteCollectionUrl = ServerUrl + "/" + path.Trim('/');
                Store.AddSiteCollection(siteCollectionUrl);
                sites.Add(siteCollectionUrl);
            }
            Open(new CoreService(Store), typeof(ICoreService), "Core", sites);
            Open(new DistributionService(Store), typeof(IDistributionService), "Distribution", sites);
            Open(new DocumentManagementService(Store), typeof(IDocumentManagementService), "DocumentManagement", sites);
            Open(new ControlService(Store), typeof(IControlService), "Control", sites);
            Open(new LoggingService(Store), typeof(ILoggingService), "Logging", sites);
        }

        /// <summary>
        /// http(s)://127.0.0.1:{port}, the server's root.
        /// </summary>
        public string ServerUrl { get; }

        public Store Store { get; } = new Store();

        /// <summary>
        /// A port on 127.0.0.1 that nothing listens on now.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void Open(object service, Type contract, string name, IEnumerable<string> sites)
        {
            var host = new ServiceHost(service);
            // The control service answers REST calls, the others SOAP.
            bool rest = contract == typeof(IControlService);
            foreach (string site in sites)
            {
                Binding binding = rest
                    ? (Binding)new WebHttpBinding(https ? WebHttpSecurityMode.Transport : WebHttpSecurityMode.None)
                    : new BasicHttpBinding(https ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
                ServiceEndpoint endpoint = host.AddServiceEndpoint(contract, binding, site + StaticResources.IntegrationUrl + "/" + name + "Service.svc");
                if (rest)
                {
                    endpoint.EndpointBehaviors.Add(new WebHttpBehavior());
                }
            }
            host.Open();
            hosts.Add(host);
        }

        public void Dispose()
        {
            foreach (ServiceHost host in hosts)
            {
                host.Close();
            }
        }
    }
}
