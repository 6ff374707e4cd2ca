// Stands in for the VSTO runtime's add-in base class (Microsoft.Office.Tools.AddInBase): the members
// the generated ThisAddIn code overrides and calls. The host (OfficeStandIn.AddInHost) drives it
// in the order Office does: Initialize, InitializeDataBindings, the ribbon request,
// FinishInitialization (which raises Startup), and at the end OnShutdown (which raises Shutdown).
using System;
using System.ComponentModel;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase : ISupportInitialize
    {
        private readonly IServiceProvider serviceProvider;
        private IRibbonExtensibility ribbonExtensibility;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        // No document-level data cache exists for an add-in here.
        public ICachedDataProvider DataHost
        {
            get { return null; }
        }

        // The host hands out its application object (and any other host item) by type.
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)this.serviceProvider.GetService(type);
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void InitializeDataBindings()
        {
        }

        protected virtual void FinishInitialization()
        {
            this.OnStartup();
        }

        protected virtual void OnStartup()
        {
            this.Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            this.Shutdown?.Invoke(this, EventArgs.Empty);
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        internal void RunInitialize()
        {
            this.Initialize();
            this.InitializeDataBindings();
        }

        internal void RunFinishInitialization()
        {
            this.FinishInitialization();
        }

        // Office asks once for the add-in's ribbon; later requests get the same object.
        internal IRibbonExtensibility RequestRibbon()
        {
            return this.ribbonExtensibility ?? (this.ribbonExtensibility = this.CreateRibbonExtensibilityObject());
        }

        internal void RunShutdown()
        {
            this.OnShutdown();
        }
    }
}
