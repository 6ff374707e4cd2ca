/*
 * Holds the Outlook add-in's state and wires it to Outlook's events. The VSTO runtime constructs
 * it and then runs Initialize, which fetches the Outlook Application and registers the add-in in
 * Globals. FinishInitialization then attaches the Startup and Shutdown handlers. The selected
 * administration, portal and site collection URL live here, and setting a new URL loads the
 * portal's add-in settings and invalidates the ribbon. Explorer selection changes are split into
 * mail items and subjects of other items for the ribbon to read. Each open mail or appointment
 * inspector is wrapped in an OutlookInspector and kept in InspectorWindows until its Close event
 * removes it.
 */
namespace MelviRio
{
	[global::Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
	[global::System.Security.Permissions.PermissionSet(global::System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
	public sealed partial class ThisAddIn : global::Microsoft.Office.Tools.Outlook.OutlookAddInBase
	{
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public ThisAddIn(global::Microsoft.Office.Tools.Outlook.Factory factory, global::System.IServiceProvider serviceProvider)
			: base(factory, serviceProvider, "AddIn", "ThisAddIn")
		{
			// new Guid() equals Guid.Empty; writing the field directly means construction persists
			// nothing through the SelectedAdministrationId setter.
			this._selectedAdministrationId = new global::System.Guid();
			this._selectedAdministrationName = string.Empty;
			// "-" marks that no portal is chosen; the SiteCollectionUrl setter replaces it with
			// the URL it receives while it is still "-".
			this._selectedPortal = "-";
			this._siteCollectionUrl = string.Empty;
			// Type.Missing is the value COM interop takes for an omitted optional argument.
			this.missing = global::System.Type.Missing;
			// InitializeControls later creates the task pane collection through Globals.Factory,
			// so it must be stored here before Initialize runs.
			global::MelviRio.Globals.Factory = factory;
		}

		/// <summary>
		/// These private setters go through the public properties, so their side effects apply:
		/// SetSiteCollectionUrl may load settings and invalidate the ribbon, and
		/// SetSelectedAdministrationId persists the id.
		/// </summary>
		private void SetSiteCollectionUrl(global::System.String _value)
		{
			this.SiteCollectionUrl = _value;
		}

		private void SetSelectedAdministrationId(global::System.Guid _value)
		{
            SelectedAdministrationId = _value;
		}

		private void SetSelectedAdministrationName(global::System.String _value)
		{
			SelectedAdministrationName = _value;
		}

		private void SetSelectedAdministrationSubjectDossierUri(global::System.String _value)
		{
			SelectedAdministrationSubjectDossierUri = _value;
		}

		/// <summary>
		/// mailRibbon exists only after Office asked for the ribbon, and its ribbon member may
		/// still be null, so both are checked before invalidating.
		/// </summary>
		private void RefreshRibbon()
		{

			if (this.mailRibbon != null)
			{
				if (this.mailRibbon.ribbon != null)
				{
					this.mailRibbon.ribbon.Invalidate();
				}
			}
		}

		public global::System.Guid SelectedAdministrationId {
			get {
				return this._selectedAdministrationId;

			}
			set {
				this._selectedAdministrationId = value;
				// Every assignment, Guid.Empty included, is written to the common settings as the
				// Guid's string form.
				this.manageCommonSettings.UpdateSettingValue("SelectedAdministrationId", value.ToString(), true);
				// Clearing the id drops the name and dossier URI through their fields; a non-empty
				// id leaves both to be set separately.
				if (value.Equals(global::System.Guid.Empty))
				{
					this._selectedAdministrationName = string.Empty;
					this._selectedAdministrationSubjectDossierUri = string.Empty;
				}
			}
		}

		public global::System.String SelectedAdministrationName {
			get {
				return this._selectedAdministrationName;

			}
			set {
				this._selectedAdministrationName = value;

			}
		}

		public global::System.String SelectedAdministrationSubjectDossierUri {
			get {
				return this._selectedAdministrationSubjectDossierUri;
			}
			set {
				this._selectedAdministrationSubjectDossierUri = value;
			}
		}

		public global::System.Boolean AdministrationFiltering {
			get {
				// Compared in lower case, so "None", "NONE" and "none" all turn filtering off,
				// while any other value such as "Single" turns it on.
				return (global::MelviRio.Properties.Settings.Default.MultiAdministration.ToLower() != "none");
			}
		}

		public global::System.String SelectedPortal {
			get {
				return _selectedPortal;
			}
			set {
				// Assigning null or "" reads back as "-", the same marker as no chosen portal.
				if (System.String.IsNullOrEmpty(value))
				{
					_selectedPortal = "-";
				}
				else
				{
					_selectedPortal = value;
				}

			}
		}

		public global::System.String SiteCollectionUrl {
			get {
				return this._siteCollectionUrl;
			}
			set {
				// Assigning the current value does nothing: no settings load and no ribbon
				// refresh.
				if (this._siteCollectionUrl != value) {

					this._siteCollectionUrl = value;

                    // A null or empty URL is stored but loads no settings.
                    if (!System.String.IsNullOrEmpty(this._siteCollectionUrl))
                    {
                        LoadAddInSettings();
                    }

                    // While no portal is chosen the portal takes the URL: with portal "-" and a
                    // new URL U, SelectedPortal becomes U; an already chosen portal is kept.
                    if (this._selectedPortal == "-")
                    {
                        this._selectedPortal = value;
                    }

                    if (this.mailRibbon != null)
					{
						if (this.mailRibbon.ribbon != null)
						{
							this.mailRibbon.ribbon.Invalidate();
						}
					}
				}


			}
		}

		public global::System.Boolean SiteCollectionUrlIsKnown {
			get {
				// True for any non-empty URL; null and "" count as unknown.
				global::System.Boolean flag = !(global::System.String.IsNullOrEmpty(this.SiteCollectionUrl));
				return flag;
			}
		}

		public global::System.Net.ICredentials Credentials {
			get {
				return this._credentials;

			}
			set {
				this._credentials = value;

			}
		}

		public global::System.String FileName {
			get {
				return this._fileName;
			}
			set {
				this._fileName = value;
			}
		}

		public global::System.Collections.Generic.Dictionary<string, object> RelationDossier {
			get {
				return this._relationDossier;
			}
			set {
				this._relationDossier = value;
			}
		}

		/// <summary>
		/// Undoes the subscription made in ThisAddIn_Startup; a new delegate removes it because
		/// delegates compare by target and method.
		/// </summary>
		private void ThisAddIn_Shutdown(object sender, global::System.EventArgs e)
		{
			global::System.AppDomain.CurrentDomain.UnhandledException -= new global::System.UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);

		}

		private void ActiveExplorer_Activate()
		{
			// Activation reruns the selection handler so the ribbon reflects the selection of the
			// explorer just activated.
			this.ActiveExplorer_SelectionChange();
		}

		private void ActiveExplorer_SelectionChange()
		{
			// Without a ribbon nothing is collected and the previous selection lists stay as they
			// were.
			if (this.mailRibbon == null)
			{
				return;
			}

			this.SelectionContainsNonmailitem = false;

			System.Collections.Generic.List<global::Microsoft.Office.Interop.Outlook.MailItem> selectedMailItems = new System.Collections.Generic.List<global::Microsoft.Office.Interop.Outlook.MailItem>();

			System.Collections.Generic.List<System.String> nonmailitemSubjects = new System.Collections.Generic.List<System.String>();

			// Reads the explorer again through Globals.ThisAddIn, which Initialize set, and stores
			// it in the field.
			this.activeExplorer = global::MelviRio.Globals.ThisAddIn.Application.ActiveExplorer();

			global::Microsoft.Office.Interop.Outlook.Selection selection = this.activeExplorer.Selection;

			if (selection != null)
			{
				// Outlook's Selection is indexed from 1 to Count, not from 0.
				for (int i = 1; i <= selection.Count; ++i)
				{
					global::Microsoft.Office.Interop.Outlook.MailItem mailItem = selection[i] as global::Microsoft.Office.Interop.Outlook.MailItem;

					if (mailItem != null)
					{
						selectedMailItems.Add(mailItem);
					}
					else
					{
						// Any item that is not a MailItem sets the flag, but only report, contact,
						// appointment, task and meeting items add a subject ("-" for a blank one),
						// so the subject list can be shorter than the number of non-mail items.
						this.SelectionContainsNonmailitem = true;

						if (selection[i] is global::Microsoft.Office.Interop.Outlook.ReportItem)
						{
							global::Microsoft.Office.Interop.Outlook.ReportItem reportItem = selection[i] as global::Microsoft.Office.Interop.Outlook.ReportItem;
							nonmailitemSubjects.Add((System.String.IsNullOrEmpty(reportItem.Subject) ? "-" : reportItem.Subject));
						}
						else if (selection[i] is global::Microsoft.Office.Interop.Outlook.ContactItem)
						{
							global::Microsoft.Office.Interop.Outlook.ContactItem contactItem = selection[i] as global::Microsoft.Office.Interop.Outlook.ContactItem;
							nonmailitemSubjects.Add((System.String.IsNullOrEmpty(contactItem.Subject) ? "-" : contactItem.Subject));
						}
						else if (selection[i] is global::Microsoft.Office.Interop.Outlook.AppointmentItem)
						{
							global::Microsoft.Office.Interop.Outlook.AppointmentItem appointmentItem = selection[i] as global::Microsoft.Office.Interop.Outlook.AppointmentItem;
							nonmailitemSubjects.Add((System.String.IsNullOrEmpty(appointmentItem.Subject) ? "-" : appointmentItem.Subject));
						}
						else if (selection[i] is global::Microsoft.Office.Interop.Outlook.TaskItem)
						{
							global::Microsoft.Office.Interop.Outlook.TaskItem taskItem = selection[i] as global::Microsoft.Office.Interop.Outlook.TaskItem;
							nonmailitemSubjects.Add((System.String.IsNullOrEmpty(taskItem.Subject) ? "-" : taskItem.Subject));
						}
						else if (selection[i] is global::Microsoft.Office.Interop.Outlook.MeetingItem)
						{
							global::Microsoft.Office.Interop.Outlook.MeetingItem meetingItem = selection[i] as global::Microsoft.Office.Interop.Outlook.MeetingItem;
							nonmailitemSubjects.Add((System.String.IsNullOrEmpty(meetingItem.Subject) ? "-" : meetingItem.Subject));
						}
					}
				}
			}


			// The subject list is replaced only when a non-mail item was found, so readers should
			// check SelectionContainsNonmailitem before using it.
			if (this.SelectionContainsNonmailitem)
			{
				this.SelectedExplorerNonmailitemsSubjects = nonmailitemSubjects;
			}


			// The mail list is replaced on every run and is empty when nothing or only non-mail
			// items are selected.
			this.SelectedExplorerMailItems = selectedMailItems;

			this.mailRibbon.Invalidate_ExplorerChange();
		}

		private void Inspectors_NewInspector(global::Microsoft.Office.Interop.Outlook.Inspector newMailInspector)
		{
			// Only mail and appointment windows are wrapped; other item types are ignored.
			if (newMailInspector.CurrentItem is global::Microsoft.Office.Interop.Outlook.MailItem)
			{
				this.HandleInspector(newMailInspector);
			}

			if (newMailInspector.CurrentItem is global::Microsoft.Office.Interop.Outlook.AppointmentItem)
			{
				this.HandleInspector(newMailInspector);
			}
		}

		private void HandleInspector(global::Microsoft.Office.Interop.Outlook.Inspector newMailInspector)
		{
			// Wraps each inspector once: FindOutlookInspector returns the existing wrapper when
			// this Inspector is already in the list.
			if (this.FindOutlookInspector(newMailInspector) == null)
			{
				global::MelviRio.OutlookInspector _outlookInspector = new MelviRio.OutlookInspector(newMailInspector);

				// The Close handler takes the wrapper out of InspectorWindows again.
				_outlookInspector.Close += new System.EventHandler(WrappedInspectorWindow_Close);
				InspectorWindows.Add(_outlookInspector);
				// Of the paths that wrap an inspector, only this one also invalidates the ribbon.
				this.mailRibbon.InvalidateRibbon();
			}
		}

		public global::MelviRio.OutlookInspector FindOutlookInspector(object inspector)
		{
			global::MelviRio.OutlookInspector _outlookInspector = null;

			// Linear search that returns the first wrapper whose Inspector equals the argument by
			// ==, or null when none does.
			foreach (global::MelviRio.OutlookInspector os in InspectorWindows)
			{
				if (os.Inspector == inspector)
				{
					_outlookInspector = os;
					break;
				}
			}

			return _outlookInspector;
		}

		/// <summary>
		/// Probeert de actuele OutlookInspector te vinden zonder nieuwe te maken.
		/// </summary>
		public global::MelviRio.OutlookInspector FindOutlookInspectorByUniqueId(System.Guid uniqueMailItemId)
		{
			global::MelviRio.OutlookInspector _outlookInspector = null;

			// Matches by UniqueMailItemId with Guid.Equals and returns null when no open wrapper
			// has that id.
			foreach (global::MelviRio.OutlookInspector os in InspectorWindows)
			{
				if (os.UniqueMailItemId.Equals(uniqueMailItemId))
				{
					_outlookInspector = os;
					break;
				}
			}

			return _outlookInspector;
		}
		public global::MelviRio.OutlookInspector FindOutlookInspector(global::Microsoft.Office.Core.IRibbonControl control)
		{
			// as yields null when the control's context is not an Inspector.
			global::Microsoft.Office.Interop.Outlook.Inspector _inspector = (control.Context as global::Microsoft.Office.Interop.Outlook.Inspector);

			global::MelviRio.OutlookInspector _outlookInspector = this.FindOutlookInspector(_inspector);
			if (_outlookInspector == null)
			{
				// only an inspector the add-in has not seen yet gets wrapped; an explorer context has none
				if (_inspector != null)
				{
					// Same rule as Inspectors_NewInspector: only mail and appointment items are
					// wrapped, and for any other item null is returned.
					if (_inspector.CurrentItem is global::Microsoft.Office.Interop.Outlook.MailItem || _inspector.CurrentItem is global::Microsoft.Office.Interop.Outlook.AppointmentItem)
					{
						_outlookInspector = new MelviRio.OutlookInspector(_inspector);
						_outlookInspector.Close += new System.EventHandler(WrappedInspectorWindow_Close);
						InspectorWindows.Add(_outlookInspector);
					}
				}
			}
			return _outlookInspector;
		}

		public void ResetInspectors()
		{
			// Calls Reset on every wrapper still in the list, that is, each one not yet removed by
			// its Close event.
			foreach (global::MelviRio.OutlookInspector _os in InspectorWindows)
			{
				_os.Reset();
			}
		}

		private void WrappedInspectorWindow_Close(object sender, System.EventArgs e)
		{
			// The cast holds because this handler is attached only to OutlookInspector.Close.
			global::MelviRio.OutlookInspector os = (global::MelviRio.OutlookInspector)sender;
			// Detaching before removal leaves the list holding no handler link to the closed
			// wrapper.
			os.Close -= new System.EventHandler(WrappedInspectorWindow_Close);
			InspectorWindows.Remove(os);
		}

		protected override global::Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
		{
			// The field keeps the ribbon that the selection, inspector and settings code later
			// invalidate.
			this.mailRibbon = new global::MelviRio.mailRibbon();

			return this.mailRibbon;
		}

		private void CheckIfOutlookIsTriggeredFromWcc()
		{
			// An inspector already open when this runs raised no NewInspector for this add-in, so
			// it is wrapped here; appointments are not checked on this path.
			global::Microsoft.Office.Interop.Outlook.Inspector _activeInspector = global::MelviRio.Globals.ThisAddIn.Application.ActiveInspector();

			if (_activeInspector != null)
			{
				if (_activeInspector.CurrentItem is global::Microsoft.Office.Interop.Outlook.MailItem)
				{
					if (((global::Microsoft.Office.Interop.Outlook.MailItem)_activeInspector.CurrentItem) != null)
					{
						// The same duplicate check as HandleInspector keeps a second wrapper for
						// one window off the list.
						if (this.FindOutlookInspector(_activeInspector) == null)
						{
							global::MelviRio.OutlookInspector _activeOutlookInspector = new MelviRio.OutlookInspector(_activeInspector);
							_activeOutlookInspector.Close += new System.EventHandler(WrappedInspectorWindow_Close);
							InspectorWindows.Add(_activeOutlookInspector);
						}
					}
				}
			}
		}

		private void LoadAddInSettings()
		{



            // Hands the shared loader the URL, the LoadSettingsInThread flag, a ribbon refresh
            // callback, the dispatcher captured at startup and this add-in's settings object.
            BelreLor.Utils.LoadAddInSettings(this.SiteCollectionUrl, this.LoadSettingsInThread, () =>
			{
				// The callback repeats RefreshRibbon's null checks.
				if (this.mailRibbon != null)
				{
					if (this.mailRibbon.ribbon != null)
					{
						this.mailRibbon.ribbon.Invalidate();
					}
				}
			}, addinDispatcher,global::MelviRio.Properties.Settings.Default);



		}

		private void InternalStartup()
		{
			// Called from FinishInitialization before OnStartup, so both handlers are attached by
			// the time Startup is raised.
			this.Startup += new System.EventHandler(this.ThisAddIn_Startup);
			this.Shutdown += new System.EventHandler(this.ThisAddIn_Shutdown);
		}

		private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
		{
            // Convert.ToString returns an empty string for a null exception object instead of
            // throwing.
            System.Windows.Forms.MessageBox.Show(System.Convert.ToString(e.ExceptionObject));
        }

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override void Initialize()
		{
			// Order matters: Application and Globals.ThisAddIn must be set before anything reads
			// them, and InitializeControls uses the Factory stored by the constructor.
			base.Initialize();
			this.Application = base.GetHostItem<global::Microsoft.Office.Interop.Outlook.Application>(typeof(global::Microsoft.Office.Interop.Outlook.Application), "Application");
			global::MelviRio.Globals.ThisAddIn = this;
			System.Windows.Forms.Application.EnableVisualStyles();
			this.InitializeCachedData();
			this.InitializeControls();
			this.InitializeComponents();
			this.InitializeData();
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override void FinishInitialization()
		{
			this.InternalStartup();
			this.OnStartup();
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override void InitializeDataBindings()
		{
			// BeginInit and EndInit bracket the binding, covering the task pane collection that
			// InitializeControls created.
			this.BeginInitialization();
			this.BindToData();
			this.EndInitialization();
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		private void InitializeCachedData()
		{
			// Without a DataHost there is no cache; with one, members are filled only once its
			// cache is initialized.
			if (this.DataHost == null) return;
			if (this.DataHost.IsCacheInitialized)
			{
				this.DataHost.FillCachedData(this);
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		private void InitializeData()
		{
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		private void BindToData()
		{
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		private void StartCaching(string MemberName)
		{
			// These caching helpers dereference DataHost directly, so they need a data host to
			// exist.
			this.DataHost.StartCaching(this, MemberName);
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		private void StopCaching(string MemberName)
		{
			this.DataHost.StopCaching(this, MemberName);
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		private bool IsCached(string MemberName)
		{
			return this.DataHost.IsCached(this, MemberName);
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		private void BeginInitialization()
		{
			((global::System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.CustomTaskPanes.BeginInit();
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		private void EndInitialization()
		{
			this.CustomTaskPanes.EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this)).EndInit();
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		private void InitializeControls()
		{
			// BeginInitialization, EndInitialization and OnShutdown all use this collection, so it
			// must be created here first.
			this.CustomTaskPanes = global::MelviRio.Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		private void InitializeComponents()
		{
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		private bool NeedsFill(string MemberName)
		{
			return this.DataHost.NeedsFill(this, MemberName);
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override void OnShutdown()
		{
			((global::System.IDisposable)(this.CustomTaskPanes)).Dispose();
			// The task panes are disposed before the base shutdown runs.
			base.OnShutdown();
		}
	}
}
