using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DorneRen;
using OfficeStandIn;
using WebServicesStandIn;
using Welrero.CommunicationCentre.WebClients.CoreServiceWS;

namespace WordExample
{
    /// <summary>
    /// Does Word's part towards the DorneRen add-in through the Office stand-in: starts Word with one
    /// active document, loads the add-in as Office does, asks for its ribbon markup (which calls
    /// OnLoad) and then runs the ribbon callbacks named on the command line, printing what they
    /// return.
    ///
    ///   WordExample.exe [--services-port port] [--document path-or-address] [--site site-collection-url] [callback:controlId ...]
    ///
    /// e.g. getLabel:setPortalButton getEnabled:buttonLoadTemplate getVisible:groupAdministration
    /// onAction:buttonAbout. Without a document a new, unsaved one is active. A site collection url
    /// is set on the add-in's ribbon as a chosen portal would be, which loads the portal's settings.
    /// --services-port starts the web-service stand-in on 127.0.0.1:port with the site collection
    /// /sites/communication (the site unless --site is given), the add-in's server settings and an
    /// administration of this user, chosen before.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string document = null;
            string siteCollectionUrl = null;
            string servicesPort = null;
            var callbacks = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--services-port" && i + 1 < args.Length) servicesPort = args[++i];
                else if (args[i] == "--document" && i + 1 < args.Length) document = args[++i];
                else if (args[i] == "--site" && i + 1 < args.Length) siteCollectionUrl = args[++i];
                else if (args[i].Contains(":")) callbacks.Add(args[i]);
                else
                {
                    Console.Error.WriteLine("usage: WordExample.exe [--services-port port] [--document path] [--site url] [callback:controlId ...]");
                    return 2;
                }
            }

            ServiceStandIn services = null;
            if (servicesPort != null)
            {
                services = new ServiceStandIn(int.Parse(servicesPort), "/sites/communication");
                siteCollectionUrl = siteCollectionUrl ?? services.ServerUrl + "/sites/communication";
                services.Store.SetSetting("DorneRen.Properties", "MultiAdministration", "Multiple");
                var administration = new Administration { Id = Guid.NewGuid(), Name = "Members", SubjectDossierUri = siteCollectionUrl + "/Members" };
                services.Store.CurrentUser = Environment.UserName;
                services.Store.AddAdministration(administration, Environment.UserName);
                new BelreLor.ManageCommonSettings().UpdateSettingValue("SelectedAdministrationId", administration.Id.ToString(), true);
                Console.WriteLine("Web-service stand-in: " + siteCollectionUrl + ", administration " + administration.Name);
            }

            // Word with its active document.
            var word = new WordApplication();
            if (document != null)
            {
                word.Documents.Open(document);
            }
            else
            {
                object missing = Type.Missing;
                word.Documents.Add(ref missing, ref missing, ref missing, ref missing);
            }
            Console.WriteLine("Active document: " + word.ActiveDocument.FullName + " (path '" + word.ActiveDocument.Path + "')");

            // Office loads the add-in and asks for its ribbon; the markup's onLoad gets the ribbon UI.
            var host = new AddInHost(word);
            var addIn = (ThisAddIn)host.Start(typeof(ThisAddIn).Assembly);
            string markup = host.GetCustomUI("Microsoft.Word.Document");
            XDocument customUI = XDocument.Parse(markup);
            Console.WriteLine("GetCustomUI: " + customUI.Descendants().Count(e => e.Attribute("id") != null) + " controls, onLoad=" + (string)customUI.Root.Attribute("onLoad"));
            Console.WriteLine("Ribbon given to Office is ThisAddIn.ActiveRibbon: " + ReferenceEquals(host.Ribbon, addIn.ActiveRibbon));

            if (siteCollectionUrl != null)
            {
                // As the ribbon's portal helper does: the settings load runs before the setter returns.
                addIn.ActiveRibbon.LoadSettingsInThread = false;
                addIn.ActiveRibbon.SiteCollectionUrl = siteCollectionUrl;
                addIn.ActiveRibbon.LoadSettingsInThread = true;
                Console.WriteLine("SiteCollectionUrl set: " + addIn.ActiveRibbon.SiteCollectionUrl);
            }

            foreach (string call in callbacks)
            {
                string callback = call.Substring(0, call.IndexOf(':'));
                string controlId = call.Substring(call.IndexOf(':') + 1);
                try
                {
                    object result = host.Call(controlId, callback);
                    Console.WriteLine(callback + "(" + controlId + ") = " + (result ?? "(done)"));
                }
                catch (Exception e)
                {
                    Console.WriteLine(callback + "(" + controlId + ") failed: " + e.GetType().Name + ": " + e.Message);
                }
            }

            Console.WriteLine("Ribbon invalidated: " + host.RibbonUI.Invalidations + " time(s); controls: " + string.Join(", ", host.RibbonUI.InvalidatedControls));
            host.Shutdown();
            services?.Dispose();
            return 0;
        }
    }
}
