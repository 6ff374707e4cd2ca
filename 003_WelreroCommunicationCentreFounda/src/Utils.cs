/*
 * Error logging for the controls: the message and its exception go to the logging web service of
 * the site collection, at {site}{IntegrationUrl}/LoggingService.svc as WebClient builds its
 * addresses. A failure to log is swallowed, so it never hides the error being reported. The add-ins
 * (BelreLor.Utils) log through it as well.
 */
using System;
using System.ServiceModel;
using Welrero.CommunicationCentre.WebClients.WccLoggingService;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    public static class Utils
    {
        public static void LogMessage(string site, string user, string source, string message, Exception e)
        {
            ChannelFactory<ILoggingService> factory = null;
            try
            {
                bool secure = site.StartsWith(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
                var binding = new BasicHttpBinding(secure ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                var address = new EndpointAddress(site.TrimEnd('/') + StaticResources.IntegrationUrl + "/LoggingService.svc");
                factory = new ChannelFactory<ILoggingService>(binding, address);
                factory.CreateChannel().LogException(DateTime.Now, site, user, source, string.Empty, site, message,
                    e != null ? e.Message : string.Empty, e != null ? e.ToString() : string.Empty);
                factory.Close();
            }
            catch
            {
                if (factory != null)
                {
                    factory.Abort();
                }
            }
        }
    }
}
