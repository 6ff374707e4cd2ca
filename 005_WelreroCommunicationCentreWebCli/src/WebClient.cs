/*
 * Holds one site collection url and from it builds a WCF client per service on demand. Each
 * service property creates its client on the first read with a fresh binding and address, stores
 * it, and reuses it afterwards. The binding follows the url's scheme, using transport security,
 * and optionally Windows credentials, over https. Dispose closes each client that was created, and
 * aborts it when it is faulted or its close fails.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Welrero.CommunicationCentre.WebClients.AuthenticationServiceWS;
using Welrero.CommunicationCentre.WebClients.CoreServiceWS;
using Welrero.CommunicationCentre.WebClients.DistributionServiceWS;
using Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS;
using Welrero.CommunicationCentre.WebClients.ExportServiceWS;
using Welrero.CommunicationCentre.WebClients.MeetingServiceWS;

namespace Welrero.CommunicationCentre.WebClients
{
    /// <summary>
    /// Gives access to the web services of one site collection. Each service client is created
    /// the first time its service is used, at {site collection url}{IntegrationUrl}/{Name}Service.svc;
    /// disposing closes the clients that were created.
    /// </summary>
    public class WebClient : IDisposable
    {
        private readonly string siteCollectionUrl;
        /// <summary>
        /// Takes effect only over https; see CreateBinding.
        /// </summary>
        private readonly bool useWindowsCredentials;

        public WebClient(string siteCollectionUrl)
            : this(siteCollectionUrl, true)
        {
        }

        /// <param name="siteCollectionUrl">The url of the site collection that hosts the services.</param>
        /// <param name="useWindowsCredentials">Whether the Windows credentials of the current user are sent (over https).</param>
        public WebClient(string siteCollectionUrl, bool useWindowsCredentials)
        {
            this.siteCollectionUrl = siteCollectionUrl;
            this.useWindowsCredentials = useWindowsCredentials;
        }

        /// <summary>
        /// Null until the matching service property is first read. The setter is private, so only
        /// those properties fill it.
        /// </summary>
        public CoreServiceClient CoreServiceClient { get; private set; }

        public DistributionServiceClient DistributionServiceClient { get; private set; }

        public DocumentManagementServiceClient DocumentManagementServiceClient { get; private set; }

        public ExportServiceClient ExportServiceClient { get; private set; }

        public MeetingServiceClient MeetingServiceClient { get; private set; }

        public AuthenticationServiceClient AuthenticationServiceClient { get; private set; }

        public ICoreService CoreService
        {
            // The first read builds the client for "Core", whose address ends in /CoreService.svc.
            // Later reads reuse that client and return its channel.
            get { return (CoreServiceClient ?? (CoreServiceClient = new CoreServiceClient(CreateBinding(), CreateAddress("Core")))).Service; }
        }

        public IDistributionService DistributionService
        {
            get { return (DistributionServiceClient ?? (DistributionServiceClient = new DistributionServiceClient(CreateBinding(), CreateAddress("Distribution")))).Service; }
        }

        public IDocumentManagementService DocumentManagementService
        {
            get { return (DocumentManagementServiceClient ?? (DocumentManagementServiceClient = new DocumentManagementServiceClient(CreateBinding(), CreateAddress("DocumentManagement")))).Service; }
        }

        public IExportService ExportService
        {
            get { return (ExportServiceClient ?? (ExportServiceClient = new ExportServiceClient(CreateBinding(), CreateAddress("Export")))).Service; }
        }

        public IMeetingService MeetingService
        {
            get { return (MeetingServiceClient ?? (MeetingServiceClient = new MeetingServiceClient(CreateBinding(), CreateAddress("Meeting")))).Service; }
        }

        public AuthenticationService AuthenticationService
        {
            get { return (AuthenticationServiceClient ?? (AuthenticationServiceClient = new AuthenticationServiceClient(CreateBinding(), CreateAddress("Authentication")))).Service; }
        }

        private EndpointAddress CreateAddress(string name)
        {
            // TrimEnd drops any trailing slashes from the url, so IntegrationUrl is appended
            // straight after it. The name then becomes the file; for example, "Export" gives
            // /ExportService.svc.
            return new EndpointAddress(siteCollectionUrl.TrimEnd('/') + StaticResources.IntegrationUrl + "/" + name + "Service.svc");
        }

        private Binding CreateBinding()
        {
            // Security is chosen from the url alone and without regard to case: a url starting
            // with HTTPS counts as secure, and any other url as plain.
            bool secure = siteCollectionUrl.StartsWith(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
            // Transport mode requires TLS, while None sends plain http. The message size and
            // reader quotas are raised to their maxima because WCF otherwise rejects replies over
            // 65536 bytes.
            var binding = new BasicHttpBinding(secure ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
            {
                Name = secure ? StaticResources.SecureHttpBindingName : StaticResources.BasicHttpBindingName,
                MaxReceivedMessageSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max
            };
            // Over plain http no client credential type is set, even when useWindowsCredentials is
            // true.
            if (secure && useWindowsCredentials)
            {
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
            }
            return binding;
        }

        /// <summary>
        /// Closes only the clients that were created. The properties keep their references, so a
        /// service read after Dispose returns a closed client's channel.
        /// </summary>
        public void Dispose()
        {
            Close(CoreServiceClient);
            Close(DistributionServiceClient);
            Close(DocumentManagementServiceClient);
            Close(ExportServiceClient);
            Close(MeetingServiceClient);
            Close(AuthenticationServiceClient);
        }

        private static void Close(ICommunicationObject client)
        {
            if (client == null)
            {
                return;
            }
            try
            {
                // A faulted client cannot be closed, because Close would throw; Abort releases it
                // at once.
                if (client.State == CommunicationState.Faulted)
                {
                    client.Abort();
                }
                else
                {
                    client.Close();
                }
            }
            catch (CommunicationException)
            {
                // Close failed on the wire or ran out of time, and Abort still releases the
                // client. Any other exception is not caught.
                client.Abort();
            }
            catch (TimeoutException)
            {
                client.Abort();
            }
        }
    }
}
