/*
 * Declares the add-in's shared state and its Startup handler. The handler captures the current
 * Dispatcher, turns on threaded settings loading, reports unhandled exceptions and subscribes to
 * new inspectors. When an explorer exists it also subscribes to that explorer's selection and
 * activation, and then it wraps any mail window already open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MelviRio
{
    internal sealed partial class Globals
    {
        private static ThisAddIn _ThisAddIn;
    }

    public sealed partial class ThisAddIn
    {
        internal Outlook.Application Application;
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        private Guid _selectedAdministrationId;
        private string _selectedAdministrationName;
        private string _selectedAdministrationSubjectDossierUri;
        private string _selectedPortal;
        private string _siteCollectionUrl;
        private string _fileName;
        private System.Net.ICredentials _credentials;
        private Dictionary<string, object> _relationDossier;
        private object missing;

        // The ribbon is created before Startup: what its callbacks reach must exist from the start.
        private mailRibbon mailRibbon;
        /// <summary>
        /// Receives the selected administration id on every SelectedAdministrationId assignment.
        /// </summary>
        private BelreLor.ManageCommonSettings manageCommonSettings = new BelreLor.ManageCommonSettings();
        /// <summary>
        /// One wrapper per open mail or appointment inspector; entries leave on their Close event.
        /// </summary>
        private List<OutlookInspector> InspectorWindows = new List<OutlookInspector>();

        // Outlook raises events only while their source is referenced.
        private Outlook.Inspectors inspectors;
        private Outlook.Explorer activeExplorer;
        /// <summary>
        /// The Dispatcher of the thread that ran Startup, passed on to the settings loader.
        /// </summary>
        private Dispatcher addinDispatcher;

        public bool SelectionContainsNonmailitem { get; set; }

        public List<string> SelectedExplorerNonmailitemsSubjects { get; set; }

        public List<Outlook.MailItem> SelectedExplorerMailItems { get; set; }

        public bool LoadSettingsInThread { get; set; }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // Set first so later settings loads receive this thread's dispatcher.
            this.addinDispatcher = Dispatcher.CurrentDispatcher;
            this.LoadSettingsInThread = true;
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);

            this.inspectors = this.Application.Inspectors;
            this.inspectors.NewInspector += new Outlook.InspectorsEvents_NewInspectorEventHandler(this.Inspectors_NewInspector);

            // Outlook started for a mail (e.g. from an export) has no explorer window.
            this.activeExplorer = this.Application.ActiveExplorer();
            if (this.activeExplorer != null)
            {
                this.activeExplorer.SelectionChange += new Outlook.ExplorerEvents_10_SelectionChangeEventHandler(this.ActiveExplorer_SelectionChange);
                this.activeExplorer.Activate += new Outlook.ExplorerEvents_10_ActivateEventHandler(this.ActiveExplorer_Activate);
            }

            // Runs after NewInspector is attached, so only a window already open is handled here.
            this.CheckIfOutlookIsTriggeredFromWcc();
        }
    }
}
