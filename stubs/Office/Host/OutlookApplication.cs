// Stands in for a running Outlook: the application with its main (explorer) window and the
// selection in it, the inspector windows items are opened in (with the Word editor of a mail's
// body), the Sent Items folder and the signed-in user.
//
//   var outlook = new OutlookApplication { CurrentUser = new OutlookRecipient(new OutlookAddressEntry("Me", "me@example.org")) };
//   outlook.Explorer.Select(mail1, mail2);             // raises SelectionChange
//   OutlookInspector window = outlook.Open(mail1);     // raises NewInspector; the active inspector
//   window.Close();                                    // raises Close
//   mail1.Send();                                      // raises ItemAdd of outlook.SentMail.Items
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeStandIn
{
    public sealed class OutlookApplication : Application, NameSpace
    {
        private readonly List<OutlookInspector> openInspectors = new List<OutlookInspector>();

        public OutlookApplication()
        {
            this.Explorer = new OutlookExplorer();
            this.Inspectors = new OutlookInspectors();
            this.SentMail = new OutlookFolder();
            Running = this;
        }

        // The Outlook that "new Application()" attaches to: the one created last.
        internal static OutlookApplication Running { get; private set; }

        public OutlookExplorer Explorer { get; private set; }

        public OutlookInspectors Inspectors { get; private set; }

        // The Sent Items folder: a mail that is sent arrives there.
        public OutlookFolder SentMail { get; private set; }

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

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return this.SentMail;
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

        // The body of a mail is edited in Word.
        public object WordEditor
        {
            get
            {
                OutlookMailItem mail = this.CurrentItem as OutlookMailItem;
                return mail == null ? null : new OutlookWordEditor(mail);
            }
        }

        // The user closes the window.
        public void Close()
        {
            this.openInspectors.Remove(this);
            this.close?.Invoke();
        }
    }

    public sealed class OutlookFolder : MAPIFolder
    {
        public OutlookFolder()
        {
            this.Items = new OutlookItems();
        }

        public OutlookItems Items { get; private set; }

        Items MAPIFolder.Items
        {
            get { return this.Items; }
        }
    }

    public sealed class OutlookItems : Items
    {
        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        // An item arrives in the folder.
        public void Add(object item)
        {
            this.ItemAdd?.Invoke(item);
        }
    }

    // The Word editor of a mail's body (Inspector.WordEditor, a Word document): one window, whose
    // selection stands at the end of the body's text (before </body> of an HTML body).
    public sealed class OutlookWordEditor
    {
        internal OutlookWordEditor(OutlookMailItem mail)
        {
            this.Windows = new OutlookWordEditorWindows(new OutlookWordEditorWindow(new OutlookWordEditorSelection(mail)));
        }

        public Word.Windows Windows { get; private set; }
    }

    public sealed class OutlookWordEditorWindows : Word.Windows
    {
        private readonly OutlookWordEditorWindow window;

        internal OutlookWordEditorWindows(OutlookWordEditorWindow window)
        {
            this.window = window;
        }

        // Word counts from 1.
        public Word.Window this[object Index]
        {
            get { return new[] { this.window }[(int)Index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return new[] { this.window }.GetEnumerator();
        }
    }

    public sealed class OutlookWordEditorWindow : Word.Window
    {
        internal OutlookWordEditorWindow(Word.Selection selection)
        {
            this.Selection = selection;
        }

        public Word.Selection Selection { get; private set; }

        public string Caption { get; set; }
    }

    public sealed class OutlookWordEditorSelection : Word.Selection
    {
        private readonly OutlookMailItem mail;

        internal OutlookWordEditorSelection(OutlookMailItem mail)
        {
            this.mail = mail;
            this.Text = string.Empty;
        }

        public string Text { get; set; }

        // Puts the text into the body at the selection's end; the selection then takes it in.
        public void InsertAfter(string Text)
        {
            string body = this.mail.HTMLBody ?? string.Empty;
            int end = body.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
            this.mail.HTMLBody = end < 0 ? body + Text : body.Insert(end, Text);
            this.Text += Text;
        }
    }
}
