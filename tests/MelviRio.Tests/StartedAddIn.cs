using System;
using System.Reflection;
using OfficeStandIn;
using Xunit;

// The add-in keeps its state in statics (Globals), as in Office, where each add-in has an AppDomain of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelviRio.Tests
{
    /// <summary>
    /// Outlook (the stand-in) with the add-in started in it as Outlook starts it and its ribbon loaded.
    /// </summary>
    internal sealed class StartedAddIn : IDisposable
    {
        public StartedAddIn(Action<OutlookApplication> beforeStart = null)
        {
            // Office loads every add-in into a fresh AppDomain, where Globals is still empty.
            Type globals = typeof(ThisAddIn).Assembly.GetType("MelviRio.Globals");
            globals.GetField("_ThisAddIn", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            globals.GetField("_factory", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

            Outlook = new OutlookApplication();
            beforeStart?.Invoke(Outlook);
            Host = new AddInHost(Outlook);
            AddIn = (ThisAddIn)Host.Start(typeof(ThisAddIn).Assembly);
            Markup = Host.GetCustomUI("Microsoft.Outlook.Explorer");
        }

        public OutlookApplication Outlook { get; private set; }

        public AddInHost Host { get; private set; }

        public ThisAddIn AddIn { get; private set; }

        public string Markup { get; private set; }

        public object Call(string controlId, string callback, object context, params object[] arguments)
        {
            return Host.Call(controlId, callback, context, arguments);
        }

        // The add-in's state of the window an item is opened in.
        public MelviRio.OutlookInspector StateOf(OfficeStandIn.OutlookInspector window)
        {
            return AddIn.FindOutlookInspector((object)window);
        }

        public void Dispose()
        {
            Host.Shutdown();
            // settings changed by a test are not kept
            Properties.Settings.Default.Reload();
        }
    }
}
