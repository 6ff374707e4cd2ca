/*
 * Checks that WebClient creates each WCF service client only when its service property is first
 * read, at an address composed from the site collection URL, and that Dispose closes the clients
 * it created. A second test checks the binding chosen for an https site.
 */
using System;
using System.ServiceModel;
using Welrero.CommunicationCentre;
using Welrero.CommunicationCentre.WebClients;
using Xunit;

namespace TalvoLix.WebClients.Tests
{
    public class WebClientTests
    {
        [Fact]
        public void CreatesOnlyTheClientsUsedAtTheComposedAddressesAndClosesThemOnDispose()
        {
            var webClient = new WebClient("http://127.0.0.1:8080/sites/portal/", false);
            // No client exists before its service property is read.
            Assert.Null(webClient.CoreServiceClient);

            Assert.NotNull(webClient.CoreService);
            Assert.NotNull(webClient.DistributionService);

            // The expected address drops the trailing slash of the constructor argument before
            // appending IntegrationUrl, so the composition does not double it.
            Assert.Equal(new Uri("http://127.0.0.1:8080/sites/portal" + StaticResources.IntegrationUrl + "/CoreService.svc"), webClient.CoreServiceClient.Endpoint.Address.Uri);
            Assert.EndsWith("/DistributionService.svc", webClient.DistributionServiceClient.Endpoint.Address.Uri.AbsolutePath);
            // The meeting service was never read, so its client was never built.
            Assert.Null(webClient.MeetingServiceClient);

            webClient.Dispose();

            // Clients stay reachable after Dispose and report Closed.
            Assert.Equal(CommunicationState.Closed, webClient.CoreServiceClient.State);
            Assert.Equal(CommunicationState.Closed, webClient.DistributionServiceClient.State);
        }

        [Fact]
        public void UsesTransportSecurityForAnHttpsSiteCollection()
        {
            using (var webClient = new WebClient("https://portal.example/", true))
            {
                // Reading the property creates the client; the returned value is unused.
                var service = webClient.ExportService;
                var binding = (BasicHttpBinding)webClient.ExportServiceClient.Endpoint.Binding;
                Assert.Equal(BasicHttpSecurityMode.Transport, binding.Security.Mode);
                Assert.Equal(HttpClientCredentialType.Windows, binding.Security.Transport.ClientCredentialType);
            }
        }
    }
}
