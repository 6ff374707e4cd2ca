using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using WebClient = Welrero.CommunicationCentre.WebClients.WebClient;
using Xunit;

namespace BelreLor.Tests
{
    /// <summary>
    /// The cookie helpers the windows use around a web-service call. Reading
    /// the login's cookies back (GetOutgoingCookies) needs the response properties .NET's WCF
    /// keeps in the operation context; Mono's client does not fill them.
    /// </summary>
    public class ExtensionsTests
    {
        [Fact]
        public void CookiesGoOutWithTheNextRequest()
        {
            using (var webClient = new WebClient("http://localhost", false))
            {
                var proxy = webClient.CoreService;
                using (new OperationContextScope(webClient.CoreServiceClient.InnerChannel))
                {
                    OperationContext.Current.SetOutgoingCookies("FedAuth=77u/PD94");

                    var request = (HttpRequestMessageProperty)OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name];
                    Assert.Equal("FedAuth=77u/PD94", request.Headers[HttpRequestHeader.Cookie]);
                }
            }
        }
    }
}
