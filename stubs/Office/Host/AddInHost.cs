// Stands in for the Office host's side of the VSTO runtime: it loads an add-in with a given
// application object as Office does and then plays Office's part towards its ribbon.
//
//   var host = new AddInHost(application);           // e.g. an OutlookApplication or WordApplication
//   host.Start(typeof(SomeAddIn).Assembly);          // ctor, Initialize, data bindings, ribbon, Startup
//   string xml = host.GetCustomUI("Microsoft.Outlook.Explorer");   // markup; calls its onLoad once
//   object label = host.Call("someButton", "getLabel", inspector); // the callback the markup names
//   host.Shutdown();                                 // raises Shutdown
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace OfficeStandIn
{
    public sealed class AddInHost : IServiceProvider, Microsoft.Office.Tools.Outlook.Factory, RibbonFactory
    {
        private readonly Dictionary<string, XDocument> loadedRibbons = new Dictionary<string, XDocument>();

        public AddInHost(object application)
        {
            this.Application = application;
            this.RibbonUI = new RibbonUI();
        }

        // The host's application object, handed to the add-in as its "Application" host item.
        public object Application { get; private set; }

        // The ribbon handle given to the add-in's onLoad callbacks; it records invalidations.
        public RibbonUI RibbonUI { get; private set; }

        public AddInBase AddIn { get; private set; }

        // The object the add-in returned from CreateRibbonExtensibilityObject.
        public IRibbonExtensibility Ribbon { get; private set; }

        // Loads the assembly's add-in (the class marked [StartupObject]) as Office does: creates it
        // with this host as factory and service provider, initializes it, asks for its ribbon and
        // finishes initialization, which raises Startup.
        public AddInBase Start(Assembly addInAssembly)
        {
            Type[] types;
            try
            {
                types = addInAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Under Mono a type built on WPF cannot load; the add-in class itself does not need it.
                types = e.Types.Where(t => t != null).ToArray();
            }

            Type addInType = types.Single(t => t.IsDefined(typeof(StartupObjectAttribute), false));
            this.AddIn = (AddInBase)Activator.CreateInstance(addInType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this, this }, null);
            this.AddIn.RunInitialize();
            this.Ribbon = this.AddIn.RequestRibbon();
            this.AddIn.RunFinishInitialization();
            return this.AddIn;
        }

        // Asks the add-in for the markup of one ribbon (Office passes ids such as
        // "Microsoft.Outlook.Explorer" or "Microsoft.Word.Document"); the first time a ribbon id
        // gives markup, its onLoad callback gets the RibbonUI.
        public string GetCustomUI(string ribbonId)
        {
            string markup = this.Ribbon.GetCustomUI(ribbonId);
            if (!string.IsNullOrEmpty(markup) && !this.loadedRibbons.ContainsKey(ribbonId))
            {
                XDocument customUI = XDocument.Parse(markup);
                this.loadedRibbons.Add(ribbonId, customUI);

                string onLoad = (string)customUI.Root.Attribute("onLoad");
                if (onLoad != null)
                {
                    this.Invoke(onLoad, this.RibbonUI);
                }
            }
            return markup;
        }

        // Calls the callback that the loaded markup names in the given attribute of a control
        // ("getLabel", "getEnabled", "onAction", ...) with an IRibbonControl for it; a dropdown's or
        // checkbox's onAction takes the further arguments Office passes (selected id and index, pressed).
        public object Call(string controlId, string callbackAttribute, object context = null, params object[] arguments)
        {
            XElement control = this.loadedRibbons.Values.SelectMany(d => d.Descendants()).FirstOrDefault(e => (string)e.Attribute("id") == controlId);
            if (control == null)
            {
                throw new ArgumentException("No loaded ribbon has a control with id '" + controlId + "'.", "controlId");
            }

            string callback = (string)control.Attribute(callbackAttribute);
            if (callback == null)
            {
                throw new ArgumentException("Control '" + controlId + "' has no " + callbackAttribute + " callback.", "callbackAttribute");
            }

            return this.Invoke(callback, new object[] { new RibbonControl(controlId, context) }.Concat(arguments).ToArray());
        }

        public void Shutdown()
        {
            this.AddIn.RunShutdown();
        }

        private object Invoke(string callback, params object[] arguments)
        {
            MethodInfo method = this.Ribbon.GetType().GetMethods().Single(m => m.Name == callback && m.GetParameters().Length == arguments.Length);
            try
            {
                return method.Invoke(this.Ribbon, arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return serviceType.IsInstanceOfType(this.Application) ? this.Application : null;
        }

        RibbonFactory Microsoft.Office.Tools.Factory.GetRibbonFactory()
        {
            return this;
        }

        CustomTaskPaneCollection Microsoft.Office.Tools.Factory.CreateCustomTaskPaneCollection(IServiceProvider hostContext, object hostItem, string primaryCookie, string identifier, object containerComponent)
        {
            return new CustomTaskPaneCollection();
        }
    }
}
