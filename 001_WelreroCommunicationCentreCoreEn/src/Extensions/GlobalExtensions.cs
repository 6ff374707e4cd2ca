using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// Services shared by the facades: the mutation logger and the product's web services.
    /// </summary>
    [IgnoreInCodeCoverage]
    public static class GlobalExtensions
    {
        public static class MutationLogging
        {
            public static class MutationLoggerFactory
            {
                private static readonly Lazy<MutationLogger> instance = new Lazy<MutationLogger>(() => new MutationLogger());

                /// <summary>
                /// The MutationLogger that the service provider registers (see
                /// EntityCoreDependencyInjectionConfig), else one shared instance.
                /// </summary>
                public static MutationLogger GetInstance()
                {
                    return ServiceLocator.ServiceProvider?.GetService(typeof(MutationLogger)) as MutationLogger ?? instance.Value;
                }
            }

            public static class PropertiesToMonitor
            {
                /// <summary>
                /// The properties whose changes are logged, as stored in the mutation logging database;
                /// none when that database cannot be read.
                /// </summary>
                public static List<MonitoredProperty> GetMonitoredProperties()
                {
                    try
                    {
                        using (var con = new MutationLoggingDataContext(HelperMethods.RetrieveMutationConnection()))
                        {
                            return con.MonitoredProperties.ToList();
                        }
                    }
                    // As MutationLogger: no access to the logging database means nothing is monitored.
                    catch
                    {
                        return new List<MonitoredProperty>();
                    }
                }
            }
        }

        /// <summary>
        /// The product's web services, each at {site}{IntegrationUrl}/{Name}Service.svc.
        /// </summary>
        public enum WebServices
        {
            Control,
            DocumentManagement
        }

        public static class WebServiceMethods
        {
            /// <summary>
            /// Calls the method of the service's REST endpoint with the parameters in the query string
            /// and returns the text it answers.
            /// </summary>
            public static string CallRestWebService(string siteUrl, WebServices service, string method, Dictionary<string, string> parameters)
            {
                string query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
                using (var client = new WebClient { UseDefaultCredentials = true, Encoding = Encoding.UTF8 })
                {
                    string response = client.DownloadString(GetServiceUrl(siteUrl, service) + "/" + method + "?" + query);
                    if (response.StartsWith("\""))
                    {
                        return JsonConvert.DeserializeObject<string>(response);
                    }
                    return response.StartsWith("<") ? XElement.Parse(response).Value : response;
                }
            }

            /// <summary>
            /// Calls the method of the service's SOAP endpoint (namespace http://tempuri.org/) with the
            /// parameters as its arguments and returns the text of its result ("" for none).
            /// </summary>
            public static string CallSoapWebService(string siteUrl, WebServices service, string method, Dictionary<string, string> parameters)
            {
                XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
                XNamespace tempuri = "http://tempuri.org/";
                var envelope = new XElement(soap + "Envelope",
                    new XElement(soap + "Body",
                        new XElement(tempuri + method, parameters.Select(p => new XElement(tempuri + p.Key, p.Value)))));
                using (var client = new WebClient { UseDefaultCredentials = true, Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                    client.Headers["SOAPAction"] = "\"" + tempuri.NamespaceName + "I" + service + "Service/" + method + "\"";
                    XElement response = XElement.Parse(client.UploadString(GetServiceUrl(siteUrl, service), envelope.ToString(SaveOptions.DisableFormatting)));
                    return response.Descendants(tempuri + (method + "Result")).FirstOrDefault()?.Value ?? "";
                }
            }

            private static string GetServiceUrl(string siteUrl, WebServices service)
            {
                return siteUrl.TrimEnd('/') + StaticResources.IntegrationUrl + "/" + service + "Service.svc";
            }
        }
    }
}
