using System;
using System.Linq;
using System.Xml.Linq;
using OfficeStandIn;
using WebServicesStandIn;
using Welrero.CommunicationCentre.WebClients.DistributionServiceWS;

namespace OutlookExample
{
    /// <summary>
    /// Does Outlook's part for the add-in MelviRio: starts it as Outlook does (the add-in class, its
    /// initialization, its ribbon, Startup), asks for the ribbon markup and loads it, puts a mail in
    /// the explorer's selection (or, with --open, opens it in a window of its own) and then calls the
    /// ribbon callbacks named on the command line, printing what they return.
    ///
    ///   OutlookExample.exe [--services-port port] [--portal url] [--subject text] [--open] callback controlId [callback controlId ...]
    ///
    /// A callback is the markup's attribute: getLabel, getSupertip, getEnabled, getVisible, onAction, ...
    /// --portal is the portal the user chose before (the add-in's "RecentPortal"). A subject
    /// "portal;message id" is a mail an export of the portal made: opened, the add-in fills it from
    /// the portal's distribution service. --services-port starts the web-service stand-in on
    /// 127.0.0.1:port with the site collection /sites/portal, the add-in's server settings and a
    /// message an export made; the mail's subject then names that message unless --subject is given.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var arguments = args.ToList();
            string servicesPort = Option(arguments, "--services-port");
            string portal = Option(arguments, "--portal");
            string subject = Option(arguments, "--subject");
            bool open = arguments.Remove("--open");
            if (arguments.Count % 2 != 0)
            {
                Console.Error.WriteLine("usage: OutlookExample.exe [--services-port port] [--portal url] [--subject text] [--open] callback controlId [callback controlId ...]");
                return 1;
            }

            ServiceStandIn services = null;
            if (servicesPort != null)
            {
                services = new ServiceStandIn(int.Parse(servicesPort), "/sites/portal");
                string siteCollectionUrl = services.ServerUrl + "/sites/portal";
                services.Store.SetSetting("MelviRio.Properties", "MultiAdministration", "Multiple");
                var messageId = Guid.NewGuid();
                services.Store.AddMessage(messageId, new Message { Subject = "Newsletter March", Body = "<html><body>Dear member,</body></html>", SenderEmailAddress = "secretary@example.org" });
                Console.WriteLine("Web-service stand-in: {0}, message {1}", siteCollectionUrl, messageId);
                subject = subject ?? siteCollectionUrl + ";" + messageId;
            }
            subject = subject ?? "Offer";

            if (portal != null)
            {
                new BelreLor.ManageCommonSettings().UpdateSettingValue("RecentPortal", portal, true);
            }

            // Outlook starts the add-in and asks for the explorer's ribbon.
            var outlook = new OutlookApplication { CurrentUser = new OutlookRecipient(new OutlookAddressEntry("Me", "me@example.org")) };
            var host = new AddInHost(outlook);
            host.Start(typeof(MelviRio.ThisAddIn).Assembly);
            string markup = host.GetCustomUI("Microsoft.Outlook.Explorer");
            Console.WriteLine("Ribbon: {0} controls", XDocument.Parse(markup).Descendants().Count(e => e.Attribute("id") != null));

            // The user selects a mail, or opens it.
            var mail = new OutlookMailItem { Subject = subject, To = "jan@example.org", HTMLBody = "<html><body>Dear Jan,</body></html>" };
            outlook.Explorer.Select(mail);
            object context = outlook.Explorer;
            if (open)
            {
                object opened = Try(() => outlook.Open(mail));
                context = outlook.ActiveInspector();
                host.GetCustomUI("Microsoft.Outlook.Mail.Read");
                Console.WriteLine("Mail opened: \"{0}\" to {1}{2}", mail.Subject, mail.To, opened is string ? " (" + opened + ")" : string.Empty);
            }
            else
            {
                Console.WriteLine("Mail selected in the explorer: \"{0}\" to {1}", mail.Subject, mail.To);
            }

            for (int i = 0; i < arguments.Count; i += 2)
            {
                string callback = arguments[i], controlId = arguments[i + 1];
                object result = Try(() => host.Call(controlId, callback, context));
                Console.WriteLine("{0} {1}: {2}", callback, controlId, Show(result));
            }

            Console.WriteLine("Mail: \"{0}\" to {1}, body {2}{3}", mail.Subject, mail.To, mail.HTMLBody, mail.Sent ? ", sent" : string.Empty);
            host.Shutdown();
            services?.Dispose();
            return 0;
        }

        private static string Option(System.Collections.Generic.List<string> arguments, string name)
        {
            int index = arguments.IndexOf(name);
            if (index < 0 || index + 1 >= arguments.Count)
            {
                return null;
            }
            string value = arguments[index + 1];
            arguments.RemoveRange(index, 2);
            return value;
        }

        // A callback that opens a window needs WPF, which Mono does not have: that is what it prints.
        private static object Try(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (Exception e)
            {
                return e.Message.Contains("PresentationFramework") ? "opens a WPF window (not under Mono)" : e.GetType().Name + ": " + e.Message;
            }
        }

        private static string Show(object result)
        {
            var bitmap = result as System.Drawing.Bitmap;
            return result == null ? "(done)" : bitmap != null ? "image " + bitmap.Width + "x" + bitmap.Height : result is string ? "\"" + result + "\"" : result.ToString();
        }
    }
}
