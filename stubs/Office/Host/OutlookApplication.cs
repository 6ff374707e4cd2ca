// Stands in for a running Outlook: the application with its main (explorer) window and the
// selection in it, the inspector windows items are opened in, and the signed-in user.
//
//   var outlook = new OutlookApplication { CurrentUser = new OutlookRecipient(new OutlookAddressEntry("Me", "me@example.org")) };
//   outlook.Explorer.Select(mail1, mail2);             // raises SelectionChange
//   OutlookInspector window = outlook.Open(mail1);     // raises NewInspector; the active inspector
//   window.Close();                                    // raises Close
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIn
{
    public sealed class OutlookApplication : Application, NameSpace
    {
        private readonly List<OutlookInspector> openInspectors = new List<OutlookInspector>();

        public OutlookApplication()
        {
            this.Explorer = new OutlookExplorer();
            this.Inspectors = new OutlookInspectors();
            Running = this;
        }

        // The Outlook that "new Application()" attaches to: the one created last.
        internal static OutlookApplication Running { get; private set; }

        public OutlookExplorer Explorer { get; private set; }

        public OutlookInspectors Inspectors { get; private set; }

        // The signed-in user (NameSpace.CurrentUser of the "MAPI" namespace).
        public Recipient CurrentUser { get; set; }

        Inspectors Application.Inspectors
        {
            get { return this.Inspectors; }
        }

        // Opens an item in a new inspector window, which becomes the active one.
        public OutlookInspector Open(object item)
        {
            OutlookInspector inspector = new OutlookInspector(item, this.openInspectors);
            this.openInspectors.Add(inspector);
            this.Inspectors.RaiseNewInspector(inspector);
            return inspector;
        }

        public Explorer ActiveExplorer()
        {
            return this.Explorer;
        }

        public Inspector ActiveInspector()
        {
            return this.openInspectors.Count == 0 ? null : this.openInspectors[this.openInspectors.Count - 1];
        }

        public NameSpace GetNamespace(string Type)
        {
            if (Type != "MAPI")
            {
                throw new ArgumentException("Outlook only knows the MAPI namespace.", "Type");
            }
            return this;
        }
    }

    // The class behind "new Microsoft.Office.Interop.Outlook.Application()": like the COM class it
    // gives the running Outlook.
    public sealed class RunningOutlook : Application
    {
        private readonly OutlookApplication outlook;

        public RunningOutlook()
        {
            this.outlook = OutlookApplication.Running;
            if (this.outlook == null)
            {
                throw new InvalidOperationException("Outlook is not running.");
            }
        }

        public Inspectors Inspectors
        {
            get { return this.outlook.Inspectors; }
        }

        public Explorer ActiveExplorer()
        {
            return this.outlook.ActiveExplorer();
        }

        public Inspector ActiveInspector()
        {
            return this.outlook.ActiveInspector();
        }

        public NameSpace GetNamespace(string Type)
        {
            return this.outlook.GetNamespace(Type);
        }
    }

    public sealed class OutlookExplorer : Explorer
    {
        private ExplorerEvents_10_ActivateEventHandler activate;

        public OutlookExplorer()
        {
            this.Selection = new OutlookSelection(new object[0]);
        }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        event ExplorerEvents_10_ActivateEventHandler Explorer.Activate
        {
            add { this.activate += value; }
            remove { this.activate -= value; }
        }

        public Selection Selection { get; private set; }

        // The user selects these items in the explorer.
        public void Select(params object[] items)
        {
            this.Selection = new OutlookSelection(items);
            this.SelectionChange?.Invoke();
        }

        // The user brings the explorer window to the front.
        public void Activate()
        {
            this.activate?.Invoke();
        }
    }

    public sealed class OutlookSelection : Selection
    {
        private readonly List<object> items;

        public OutlookSelection(IEnumerable<object> items)
        {
            this.items = new List<object>(items);
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        // Outlook counts from 1.
        public object this[object Index]
        {
            get { return this.items[(int)Index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
    }

    public sealed class OutlookInspectors : Inspectors
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        internal void RaiseNewInspector(Inspector inspector)
        {
            this.NewInspector?.Invoke(inspector);
        }
    }

    public sealed class OutlookInspector : Inspector
    {
        private readonly List<OutlookInspector> openInspectors;
        private InspectorEvents_CloseEventHandler close;

        internal OutlookInspector(object item, List<OutlookInspector> openInspectors)
        {
            this.CurrentItem = item;
            this.openInspectors = openInspectors;
        }

        event InspectorEvents_CloseEventHandler Inspector.Close
        {
            add { this.close += value; }
            remove { this.close -= value; }
        }

        public object CurrentItem { get; private set; }

        // The user closes the window.
        public void Close()
        {
            this.openInspectors.Remove(this);
            this.close?.Invoke();
        }
    }
}
