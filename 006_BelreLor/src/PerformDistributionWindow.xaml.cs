/*
 * Drives a WPF dialog that saves the active Word document to a chosen subject dossier and,
 * optionally, to parties' relation dossiers, then creates a distribution and opens a follow-up
 * page. On load, a background thread first obtains credentials and an authentication cookie. It
 * then builds the UI on the dispatcher and starts a second thread that collects the IDs of parties
 * that have a dossier. The register distribution selector reports the user's choices, which enable
 * the execute button and set the file-name length limit. Execute resolves the destinations on the
 * UI thread and starts a save thread; on success the dispatcher runs SaveDistribution and
 * Navigate, then closes the dialog. Worker threads hand results back through fields and reach the
 * UI only through Dispatcher.Invoke.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls;
using Welrero.CommunicationCentre.WebClients;
using Welrero.CommunicationCentre.WebClients.DistributionServiceWS;
using Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS;
using Cookie = Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS.Cookie;
using System.Diagnostics;
using Welrero.CommunicationCentre.WebClients.MeetingServiceWS;

namespace BelreLor
{
	/// <summary>
	/// Interaction logic for PerformDistributionWindow.xaml
	/// </summary>
	public partial class PerformDistributionWindow : WccWindow
	{


		private String dossierUri = "";
		/// <summary>
		/// Holds the thread started by InitCredentialsAndCookie, which prompts for credentials and
		/// fetches the cookie.
		/// </summary>
		private Thread checkCollectionUrlThread;
		/// <summary>
		/// Filled by the party-loading thread and read by DetermineSaveDestinations; it is assigned
		/// only when a document is present and either distribution list IDs or a selection ID are
		/// set.
		/// </summary>
		private List<Guid> partiesWithDossier;

		/// <summary>
		/// Holds the thread started by LoadPartiesAndDistributionlist.
		/// </summary>
		private Thread loadPartiesThread;

		/// <summary>
		/// Used as a flag: OnTextBoxError sets it to 1 while the file name box has a validation
		/// error and to 0 otherwise.
		/// </summary>
		private int errorCount;
		private ManageCommonSettings manageCommonSettings;
		private ExceptionWindow exceptionWindow;
		private Microsoft.Office.Interop.Word.Document _activeDocument;
		/// <summary>
		/// Holds the thread started by SaveFileToDossiers that performs the uploads.
		/// </summary>
		private Thread saveThread;

		public Microsoft.Office.Interop.Word.Document ActiveDocument
		{
			get { return _activeDocument; }
			set { _activeDocument = value; }
		}

		ObservableCollection<IndividualDistribution> individualDistributions = new ObservableCollection<IndividualDistribution>();


		/// <summary>
		/// Sets the resource culture from settings right away, but the visible texts are only
		/// assigned later in InitGui, after the credentials step succeeds.
		/// </summary>
		public PerformDistributionWindow(Microsoft.Office.Interop.Word.Document activeDocument)
		{
			InitializeComponent();
			Properties.Resources.Culture = new CultureInfo(Properties.Settings.Default.UsedCulture);
			ActiveDocument = activeDocument;
			manageCommonSettings = new ManageCommonSettings();
		}

		public Guid AdministrationIdToFilter { get; set; }
		public String AdministrationNameToFilter { get; set; }
		public string AdministrationSubjectDossierUri { get; set; }
		public Cookie AuthCookie { get; set; }
		public ICredentials Credentials { get; set; }
		public string DataSourceLocation { get; set; }
		public List<Guid> DistributionListIds { get; set; }
		public String FileName { get; set; }
		public String MultiAdministration { get; set; }
		public bool NavigateToDossier { get; set; }
		public bool NavigateToProperties { get; set; }
		public List<DossierDetail> SaveDestinations { get; set; }

		public bool SaveToDossier { get; set; }
		public bool SaveToRelationDossier { get; set; }
		public Uri SaveToSubjectDossierPath { get; set; }
		public Guid SelectedSelectionId { get; set; }
		public String SiteCollectionUrl { get; set; }

		/// <summary>
		/// Returns null until SaveDestinations exists, and returns the first destination flagged
		/// IsSubjectDossier; DetermineSaveDestinations adds at most one such entry.
		/// </summary>
		public DossierDetail SubjectDossierDetail
		{
			get
			{
				if (SaveDestinations == null)
					return null;

				return SaveDestinations.FirstOrDefault(sd => sd.IsSubjectDossier);
			}
		}


		public Guid MeetingId { get; set; }
		public MeetingMailType MeetingMailType { get; set; }

		private void PerformDistributionWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Creates the destination list before anything reads it, so SubjectDossierDetail
			// returns null rather than throwing until Execute fills the list.
			SaveDestinations = new List<DossierDetail>();

			InitCredentialsAndCookie();
		}

		private void ExecuteButton_Click(object sender, RoutedEventArgs e)
		{
			// The destinations are resolved first because the save thread, SaveDistribution and
			// Navigate all read SaveDestinations; this step runs on the UI thread and makes one
			// dossier query per party.
			DetermineSaveDestinations();
			SaveFileToDossiers();
		}



		void ExtensionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!String.IsNullOrEmpty(filenameTextBox.Text))
			{
				// Replaces everything after the last dot with the chosen extension: "report.docx"
				// gives start 7, Remove(7) leaves "report.", and inserting "pdf" yields
				// "report.pdf". A name without a dot gives start 0, so the whole text becomes just
				// the extension.
				var startPosition = filenameTextBox.Text.LastIndexOf(".") + 1;
				filenameTextBox.Text = filenameTextBox.Text.Remove(startPosition).Insert(startPosition, extensionComboBox.SelectedValue.ToString());
			}
		}



		private void FilenameTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Shows the current length against the limit, for example "12 / 128"; the limit is
			// recalculated in UpdateRemainingCharactersCheck.
			filenameSizeLabel.Content = filenameTextBox.Text.Length.ToString() + " / " + NumberOfCharacters.ToString();
		}

		private void RegisterDistributionSelector_PortalStructureError(object sender, Exception exception)
		{
			ShowException(Properties.Resources.DossierSelectionPF_PortalError, exception);
		}

		private void RegisterDistributionSelector_DistributionChoiceChanged(object sender, WccRegisterDistributionSelector.DistributionChoiceEventArgs e)
		{
			// The selector's checkbox states are copied into the properties that
			// DetermineSaveDestinations and the save thread read later.
			SaveToDossier = e.SaveToDossiersChecked;
			SaveToRelationDossier = e.SaveToRelationChecked;
			Uri subjectDossierUri = null;
			// An empty path or one that is not a valid absolute URI leaves subjectDossierUri null,
			// with no message; the execute button then stays disabled unless relation saving is
			// checked.
			try
			{
				if (!string.IsNullOrEmpty(e.SaveToSubjectDossierPath))
					subjectDossierUri = new Uri(e.SaveToSubjectDossierPath);
			}
			catch
			{
			}
			fileNamePanel.IsEnabled = SaveToDossier;
			checkBoxesPanel.IsEnabled = SaveToDossier;
			// The button is disabled first and enabled again only by one of the two branches
			// below.
			executeButton.IsEnabled = false;

			if (SaveToDossier && subjectDossierUri != null)
			{
				executeButton.IsEnabled = true;
				if (SaveToSubjectDossierPath != subjectDossierUri)
					SaveToSubjectDossierPath = subjectDossierUri;

				// The dossier path list is rebuilt with only the current subject dossier path, so
				// the length limit depends on that one path.
				LengthValidationRule.DossierPaths = new List<string>();
				var path = subjectDossierUri.ToString();
				if (!LengthValidationRule.DossierPaths.Contains(path))
					LengthValidationRule.DossierPaths.Add(path);
				UpdateRemainingCharactersCheck();

				// If a validation error was recorded earlier, the counter is cleared and the file
				// name text is assigned back to the box.
				if (this.errorCount != 0)
				{
					errorCount = 0;
					var tempFilename = filenameTextBox.Text;
					filenameTextBox.Text = tempFilename;
				}
			}
			else if (SaveToRelationDossier)
			{
				executeButton.IsEnabled = true;
			}
		}

		private void NavigateDossierCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			NavigateToDossier = true;

			// Both navigation options are mutually exclusive: checking one unchecks the other, and
			// that uncheck resets the other's flag through its own handler.
			if (navigateFileEditPageCheckBox.IsChecked.Value)
				navigateFileEditPageCheckBox.IsChecked = false;
		}

		private void NavigateDossierCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			NavigateToDossier = false;
		}

		private void NavigateFileEditPageCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			NavigateToProperties = true;

			// Mirrors NavigateDossierCheckBox_Checked so that only one navigation target is active
			// at a time.
			if (navigateDossierCheckBox.IsChecked.Value)
				navigateDossierCheckBox.IsChecked = false;
		}

		private void NavigateFileEditPageCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			NavigateToProperties = false;
		}


		private void OnTextBoxError(object sender, ValidationErrorEventArgs e)
		{
			// Reads the box's current overall error state rather than the event's added or removed
			// action, so a cleared error on one rule still counts as an error while another rule
			// fails.
			if (System.Windows.Controls.Validation.GetHasError(this.filenameTextBox))
				errorCount = 1;
			else
				errorCount = 0;

			// Marks the event handled, and execution is allowed only while the file name has no
			// validation error.
			e.Handled = true;
			executeButton.IsEnabled = errorCount == 0;
		}

		#region private methods

		/// <summary>
		/// Runs the credential prompt and cookie request off the UI thread; the three callbacks are
		/// marshalled back through the dispatcher, and only onFinished leads on to InitGui.
		/// </summary>
		private void InitCredentialsAndCookie()
		{
			Action onFinished = () =>
			{
				try
				{
					InitGui();
				}
				catch (Exception ex)
				{
					// A failure while building the UI shows only the stack trace, in a modal
					// window.
					ShowException(ex.StackTrace);

				}
			};

			// A cancelled credential prompt closes the whole dialog instead of leaving it
			// half-initialised.
			Action onCancel = () =>
			{
				loadingGrid.Visibility = Visibility.Hidden;
				System.Windows.Window.GetWindow(this).Close();
			};

			Action<String, Exception> onError = (String msg, Exception thrownException) =>
			{
				loadingGrid.Visibility = Visibility.Hidden;
				ShowException(msg, thrownException);
				Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SytaZa.PerformDistributionWindow", "InitCredentialsAndCookie-exception:" + msg, null);
			};


			loadingGrid.Visibility = Visibility.Visible;

			CredentialsWindow credentialsWindow = new CredentialsWindow();

			Thread thread = new Thread(() =>
			{
				try
				{
					bool userCanceled;
					// The dispatcher is passed so that the credentials window can be shown from
					// this worker thread.
					Credentials = CredentialsWindow.GetCredentials(SiteCollectionUrl, credentialsWindow, out userCanceled, this.Dispatcher);

					if (userCanceled)
					{
						this.Dispatcher.Invoke(
							DispatcherPriority.Normal,
							onCancel
						);
					}
					else
					{
						using (Welrero.CommunicationCentre.WebClients.WebClient webClient = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
						{
							// The returned credentials are cast to NetworkCredential to pass the
							// user name and password; the cookie is kept for later uploads in
							// Utils.SaveFile.
							AuthCookie = webClient.DocumentManagementService.GetCookieForSite(SiteCollectionUrl, ((NetworkCredential)Credentials).UserName, ((NetworkCredential)Credentials).Password);

							// Known portals are compared in lower case, so a URL differing only in
							// case is not added a second time.
							if (!manageCommonSettings.GetKnownPortals().Contains(SiteCollectionUrl.ToLower()))
							{
								manageCommonSettings.AddPortalSetting(SiteCollectionUrl, true);
							}

							this.Dispatcher.Invoke(
								DispatcherPriority.Normal,
								onFinished
							);
						}
					}
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception e)
				{
					this.Dispatcher.Invoke(
						DispatcherPriority.Normal,
						onError,
						e.Message,
						e);
				}
			});


			checkCollectionUrlThread = thread;
			checkCollectionUrlThread.Start();
		}

		/// <summary>
		/// Runs on the UI thread once credentials and the cookie are available. It sets texts and
		/// defaults, starts party loading, configures the selector and binds the file name box to
		/// FileName with its validation rules.
		/// </summary>
		void InitGui()
		{
			Title = Properties.Resources.PerformDistributionWindow_WindowTitle;
			titleLabel.Content = Properties.Resources.PerformDistributionWindow_WindowTitle;
			descriptionTextBlock.Text = Properties.Resources.PerformDistributionWindow_WindowDescription;
			executeButton.Content = Properties.Resources.PerformDistributionWindow_PerformDistribution;
			cancelButton.Content = Properties.Resources.CancelButton;

			filenameLabel.Content = Properties.Resources.PerformDistributionWindow_SpecifyFilename;
			extensionLabel.Content = Properties.Resources.PerformDistributionWindow_Extension;
			navigateDossierCheckBox.Content = Properties.Resources.PerformDistributionWindow_NavigateToDossier;
			navigateDossierCheckBox.IsChecked = Properties.Settings.Default.DossierSelectionFunction_NavigateDossierDefaultChecked;
			navigateFileEditPageCheckBox.Content = Properties.Resources.PerformDistributionWindow_EditProperties;
			navigateFileEditPageCheckBox.IsChecked = Properties.Settings.Default.DossierSelectionFunction_NavigateFilePropertiesDefaultChecked;


			// The extensions are filled before FileName is built, because FileName takes its
			// extension from the combo box text.
			InitExtensions();

			// Party loading runs on its own thread, so partiesWithDossier may still be unset while
			// the user works in the dialog.
			LoadPartiesAndDistributionlist(ActiveDocument);

			FileName = Utils.GetFileName(ActiveDocument) + "." + extensionComboBox.Text;

			registerDistributionSelector.Credentials = Credentials;
			registerDistributionSelector.SiteCollectionUrl = SiteCollectionUrl;
			registerDistributionSelector.AdministrationIdToFilter = AdministrationIdToFilter;
			registerDistributionSelector.SetCulture(Properties.Settings.Default.UsedCulture);
			registerDistributionSelector.PortalStructureError += RegisterDistributionSelector_PortalStructureError;
			// This handler is attached before Refresh, so choices raised by the refreshed selector
			// reach the window.
			registerDistributionSelector.DistributionChoiceChanged += RegisterDistributionSelector_DistributionChoiceChanged;
			registerDistributionSelector.FileName = FileName;
			registerDistributionSelector.AlwaysSaveToDossier = true;
			registerDistributionSelector.Refresh();

			// Binds to this window's FileName property (DataContext is set below) and validates on
			// every keystroke because of the PropertyChanged trigger.
			Binding binding = new Binding
			{
				Path = new PropertyPath("FileName"),
				NotifyOnValidationError = true,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};

			IllegalCharacterValidationRule illegalCharRule = new IllegalCharacterValidationRule { ValidatesOnTargetUpdated = true };

			binding.ValidationRules.Add(illegalCharRule);

			// Kept in a property because UpdateRemainingCharactersCheck later changes its dossier
			// paths and calls Validate on it directly.
			LengthValidationRule = new LengthValidationRule { Required = true, ValidatesOnTargetUpdated = true };
			binding.ValidationRules.Add(LengthValidationRule);

			filenameTextBox.SetBinding(TextBox.TextProperty, binding);
			// This is the default limit shown in the size label until a subject dossier path
			// narrows it.
			NumberOfCharacters = 128;

			filenameTextBox.DataContext = this;
			// Routes validation errors of the file name box to OnTextBoxError, which controls
			// whether the execute button is enabled.
			System.Windows.Controls.Validation.AddErrorHandler(filenameTextBox, OnTextBoxError);
		}

		private int NumberOfCharacters { get; set; }
		private LengthValidationRule LengthValidationRule { get; set; }

		private void InitExtensions()
		{
			extensionComboBox.Items.Clear();
			extensionComboBox.Items.Add("docx");
			extensionComboBox.Items.Add("doc");
			extensionComboBox.Items.Add("pdf");
			extensionComboBox.Items.Add("xps");
			extensionComboBox.Items.Add("txt");
			// "docx" is preselected, so a freshly built FileName ends in ".docx".
			extensionComboBox.SelectedItem = "docx";
		}

		/// <summary>
		/// Rebuilds SaveDestinations from the current choices. The selector's selected dossier
		/// becomes the single subject entry, followed by one relation entry for each party whose
		/// dossier lookup succeeds. Nothing is added unless SaveToDossier is set.
		/// </summary>
		private void DetermineSaveDestinations()
		{
			SaveDestinations.Clear();

			if (SaveToDossier)
			{
				if (SaveToSubjectDossierPath != null)
				{
					SaveDestinations.Add(new DossierDetail
					{
						Name = registerDistributionSelector.SelectedDossier.Name,
						Dossierpath = registerDistributionSelector.SelectedDossier.Path,
						DossierId = registerDistributionSelector.SelectedDossier.DossierId,
						DocumentLibraryId = registerDistributionSelector.SelectedDossier.DocumentLibraryId,
						IsSubjectDossier = true
					});
				}

				if (SaveToRelationDossier)
				{
					// One synchronous service query runs per party. Parties with no dossier, a
					// failed query or no document library URL are left out, because
					// LoadDossierDetail returns null for them.
					partiesWithDossier.ForEach((partyId) =>
					{
						var dossierDetail = LoadDossierDetail(partyId);
						if (dossierDetail != null)
						{
							SaveDestinations.Add(dossierDetail);
						}
					});
				}
			}
		}

		/// <summary>
		/// Maps a Word save format to a file extension. Binary and macro-enabled document formats
		/// also map to ".docx", and any format not listed throws.
		/// </summary>
		private String GetExtensionForFormat(WdSaveFormat format)
		{
			switch (format)
			{
				case WdSaveFormat.wdFormatDocument:
				case WdSaveFormat.wdFormatXMLDocument:
				case WdSaveFormat.wdFormatXMLDocumentMacroEnabled:
				case WdSaveFormat.wdFormatDocumentDefault:
					return ".docx";
				case WdSaveFormat.wdFormatText:
				case WdSaveFormat.wdFormatTextLineBreaks:
				case WdSaveFormat.wdFormatDOSText:
				case WdSaveFormat.wdFormatDOSTextLineBreaks:
				case WdSaveFormat.wdFormatUnicodeText:
					return ".txt";
				case WdSaveFormat.wdFormatHTML:
				case WdSaveFormat.wdFormatFilteredHTML:
					return ".html";
				case WdSaveFormat.wdFormatXML:
				case WdSaveFormat.wdFormatFlatXML:
				case WdSaveFormat.wdFormatFlatXMLMacroEnabled:
				case WdSaveFormat.wdFormatFlatXMLTemplate:
				case WdSaveFormat.wdFormatFlatXMLTemplateMacroEnabled:
					return ".xml";
				case WdSaveFormat.wdFormatPDF:
					return ".pdf";
				case WdSaveFormat.wdFormatRTF:
					return ".rtf";
				case WdSaveFormat.wdFormatXMLTemplate:
				case WdSaveFormat.wdFormatXMLTemplateMacroEnabled:
					return ".dotx";
				case WdSaveFormat.wdFormatTemplate:
					return ".dot";
				case WdSaveFormat.wdFormatWebArchive:
					return ".mhtml";
				case WdSaveFormat.wdFormatXPS:
					return ".xps";
				default:
					throw new Exception("WdSaveFormat value '" + format.ToString() + "' is not supported");
			}
		}

		/// <summary>
		/// Looks up the first dossier linked to the party, with the query also limited to
		/// AdministrationIdToFilter when one is set. Service errors are logged and give null, as
		/// does a result without a document library URL.
		/// </summary>
		private DossierDetail LoadDossierDetail(Guid partyId)
		{
			DossierDetail dossierDetail = null;
			Dictionary<string, object>[] businessObjectQueryResult = null;
			Dictionary<string, object> businessObject = null;

			try
			{
				using (Welrero.CommunicationCentre.WebClients.WebClient webClient = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
				{
					// Guid.Empty means no administration filter: the second query matches only on
					// the associated party ID.
					if (AdministrationIdToFilter != Guid.Empty)
						businessObjectQueryResult = webClient.CoreService.FetchBusinesObjectData("Dossier",
					@"<?xml version=""1.0"" encoding=""utf-16""?>
					<Query QueryType=""Welrero.CommunicationCentre.Application.BusinessObjects.Dossier, TalvoLix.Application.BusinessObjects"" QueryLocation=""DataStore"" Transience=""All"" xmlns=""http://www.welrero.nl/schemas/expression/2007"">
						<LogicalExpression Operator=""And"">
						<LeftHandSide>
							<CompareRelationExpression Operator=""Is"">
							<LeftHandSide>
								<CriterionExpression Member=""Id"">
								<BaseExpression>
									<CriterionExpression Member=""AssociatedParty"" />
								</BaseExpression>
								</CriterionExpression>
							</LeftHandSide>
							<RightHandSide>
								<ConstantExpression Type=""System.Guid"" Value=""" + partyId.ToString() + @""" />
							</RightHandSide>
							</CompareRelationExpression>
						</LeftHandSide>
						<RightHandSide>
							<CompareRelationExpression Operator=""Is"">
							<LeftHandSide>
								<CriterionExpression Member=""Id"">
								<BaseExpression>
									<CriterionExpression Member=""Administration"" />
								</BaseExpression>
								</CriterionExpression>
							</LeftHandSide>
							<RightHandSide>
								<ConstantExpression Type=""System.Guid"" Value=""" + AdministrationIdToFilter.ToString() + @""" />
							</RightHandSide>
							</CompareRelationExpression>
						</RightHandSide>
						</LogicalExpression>
					</Query>",
					false, Welrero.CommunicationCentre.WebClients.CoreServiceWS.RetrievalMethod.DataStore);
					else
						businessObjectQueryResult = webClient.CoreService.FetchBusinesObjectData("Dossier",
					@"<?xml version=""1.0"" encoding=""utf-16""?>
					<Query QueryType=""Welrero.CommunicationCentre.Application.BusinessObjects.Dossier, TalvoLix.Application.BusinessObjects"" QueryLocation=""DataStore"" Transience=""All"" xmlns=""http://www.welrero.nl/schemas/expression/2007"">
						<CompareRelationExpression Operator=""Is"">
						<LeftHandSide>
							<CriterionExpression Member=""Id"">
							<BaseExpression>
								<CriterionExpression Member=""AssociatedParty"" />
							</BaseExpression>
							</CriterionExpression>
						</LeftHandSide>
						<RightHandSide>
							<ConstantExpression Type=""System.Guid"" Value=""" + partyId.ToString() + @""" />
						</RightHandSide>
						</CompareRelationExpression>
					</Query>",
					false, Welrero.CommunicationCentre.WebClients.CoreServiceWS.RetrievalMethod.DataStore);


					// Only the first matching dossier is used when the query returns several.
					if (businessObjectQueryResult.Length > 0)
						businessObject = businessObjectQueryResult[0];
				}
			}
			catch (Exception e)
			{
				Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "DossierSelectionFunction", "CheckIfFileNameExists-2: " + Properties.Resources.ErrorLoadingDossier, e);
			}

			// A dossier without a document library URL yields no destination, since there would be
			// nowhere to upload to.
			if (businessObject != null && businessObject["DocumentLibraryUrl"] != null)
			{
				dossierDetail = new DossierDetail
				{
					DossierId = (Guid)businessObject["Id"],
					Name = businessObject["Name"].ToString(),
					Dossierpath = SiteCollectionUrl + businessObject["DocumentLibraryUrl"].ToString(),
					DocumentLibraryId = (Guid)businessObject["DocumentLibraryId"],
					IsRelationDossier = true
				};
			}

			return dossierDetail;
		}

		/// <summary>
		/// Collects, on a worker thread, the distinct IDs of parties that have a dossier, taken
		/// from every distribution list or else from the selected selection. The result goes into
		/// partiesWithDossier, and the loading overlay is hidden when the work is done.
		/// </summary>
		private void LoadPartiesAndDistributionlist(Microsoft.Office.Interop.Word.Document activeDocument)
		{
			Action onFinished = () =>
			{
				loadingGrid.Visibility = Visibility.Collapsed;
			};

			Action<String, Exception> onError = (String msg, Exception thrownException) =>
			{
				ShowException(msg, thrownException);
			};

			loadingGrid.Visibility = Visibility.Visible;

			Thread thread = new Thread(() =>
			{
				try
				{
					using (Welrero.CommunicationCentre.WebClients.WebClient webClient = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
					{
						List<Guid> usedInIndividualDistributions = new List<Guid>();

						if (activeDocument != null)
						{
							// Distribution lists take precedence; the selection is used only when
							// no list IDs are given.
							if (DistributionListIds != null && DistributionListIds.Count > 0)
							{
								partiesWithDossier = new List<Guid>();
								foreach (Guid distributionlistId in DistributionListIds)
								{
									// Each list uses the post communication channel name. An empty
									// name aborts loading with an InvalidOperationException, which
									// is shown through onError.
									String communicationchannelname = Welrero.CommunicationCentre.StaticResources.PostCommunicationChannelName;
									if (!String.IsNullOrEmpty(communicationchannelname))
									{
										foreach(var pId in webClient.DistributionService.GetPartyIdsFromDistributionlistWithDossier(distributionlistId, communicationchannelname, AdministrationIdToFilter).ToList())
										{
											// Parties that occur in several lists are added only
											// once.
											if (!partiesWithDossier.Contains(pId))
												partiesWithDossier.Add(pId);
										}
									}
									else
										throw new InvalidOperationException(Properties.Resources.PostCommunicationChannelNotFound);
								}
							}
							else if (SelectedSelectionId != Guid.Empty)
							{
								partiesWithDossier = new List<Guid>();
								foreach (var pId in webClient.DistributionService.GetPartyIdsFromSelectionWithDossier(SelectedSelectionId, AdministrationIdToFilter).ToList())
								{
									if (!partiesWithDossier.Contains(pId))
										partiesWithDossier.Add(pId);
								}
							}
						}

						this.Dispatcher.Invoke(
							DispatcherPriority.Normal,
							onFinished
						);
					}
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception e)
				{
					this.Dispatcher.Invoke(
						DispatcherPriority.Normal,
						onError,
						e.Message,
						e);
				}
			});

			loadPartiesThread = thread;
			loadPartiesThread.Start();
		}

		/// <summary>
		/// Opens a page after a successful save, based on the first save destination (the subject
		/// dossier when one was chosen, since it is added first). With NavigateToDossier it opens
		/// the dossier path. With NavigateToProperties it builds an edit-form URL for the uploaded
		/// file.
		/// </summary>
		private void Navigate()
		{
			if (NavigateToDossier == true | NavigateToProperties == true)
			{
				try
				{
					String documentUri = null;
					string dossierPath = string.Empty;
					Guid documentLibraryId = Guid.Empty;

					if (SaveDestinations != null && SaveDestinations.Count > 0)
					{
						var saveDestination = SaveDestinations.First();
						documentUri = dossierPath = saveDestination.Dossierpath;
						documentLibraryId = saveDestination.DocumentLibraryId;
					}

					// The edit-form URL needs both the dossier path and the library ID; without
					// them, documentUri stays as the plain dossier path.
					if (!String.IsNullOrEmpty(documentUri) && !documentLibraryId.Equals(Guid.Empty) && NavigateToProperties == true)
					{
						using (Welrero.CommunicationCentre.WebClients.WebClient webClient = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
						{
							if (!documentUri.EndsWith("/"))
								documentUri += "/";

							documentUri += "Forms/EditForm.aspx?ID=";

							// The item is located by file name inside the library. The service
							// returns -1 when no item is found; documentUri is then cleared and
							// nothing is opened.
							var itemId = webClient.DocumentManagementService.GetItemIdFromListId(dossierPath, documentLibraryId, FileName);

							if (itemId != -1)
							{
								documentUri += itemId.ToString();
								// When the library requires checkout, the file is checked out for
								// the current user before its edit form is opened.
								if (webClient.DocumentManagementService.CheckCheckoutRequiredItemFromList(dossierPath, documentLibraryId) == true)
									webClient.DocumentManagementService.CheckOutFile(SiteCollectionUrl, (dossierPath.EndsWith("/") ? dossierPath + FileName : dossierPath + "/" + FileName), ((NetworkCredential)Credentials).UserName);
							}
							else
							{
								documentUri = null;
							}

							// The Source parameter carries the dossier path; the result has the
							// form path/Forms/EditForm.aspx?ID=5&Source=path.
							if (documentUri != null)
								documentUri = documentUri + "&Source=" + dossierPath;
						}
					}

					// Only URLs under the current site collection are passed to Process.Start,
					// which opens them with the system's default handler.
					if (documentUri != null && documentUri.StartsWith(SiteCollectionUrl))
						Process.Start(documentUri);
				}
				catch (System.ComponentModel.Win32Exception ex)
				{
					// For a Win32Exception, only this specific error code is shown to the user;
					// every Win32Exception is logged.
					if (ex.ErrorCode == -2147467259)
					{
						ShowException(ex.ToString());
					}
					Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SytaZa.PerformDistributionWindow", "finishButton_Click-win32exception:" + ex.Message, ex);
				}
				catch (Exception ex)
				{
					ShowException(ex.ToString());
					Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SytaZa.PerformDistributionWindow", "finishButton_Click-exception:" + ex.Message, ex);
				}
			}
		}

		/// <summary>
		/// Creates one distribution per distribution list through the service when the selector
		/// asks for it. It reports whether a subject dossier and any relation dossiers were saved,
		/// the subject dossier URL, and a message source. Errors are logged and shown, but the
		/// dialog still continues to Navigate and closes.
		/// </summary>
		private void SaveDistribution()
		{
			if (registerDistributionSelector.CreateDistribution)
			{
				try
				{
					using (Welrero.CommunicationCentre.WebClients.WebClient webClient = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
					{
						if (DistributionListIds != null && DistributionListIds.Count > 0)
						{
							foreach (Guid distributionlistId in DistributionListIds)
							{
								String communicationchannelname = Welrero.CommunicationCentre.StaticResources.PostCommunicationChannelName;
								if (!String.IsNullOrEmpty(communicationchannelname))
								{
									// These flags and the URL come from SaveDestinations, so they
									// match what DetermineSaveDestinations produced for this run.
									bool hasMainDossier = SubjectDossierDetail != null;
									bool hasRelationDossier = SaveDestinations.Count(sd => sd.IsRelationDossier) > 0;
									var url = SubjectDossierDetail != null ? new Uri(SubjectDossierDetail.Dossierpath) : null;

									// For a meeting the source becomes "Meeting" followed by the
									// mail type name, for example "Meeting" plus the enum value's
									// name; otherwise it stays "Distribution".
									var messageSource = "Distribution";
									if (!MeetingId.Equals(Guid.Empty))
										messageSource = "Meeting" + MeetingMailType.ToString();

									// individualDistributions is passed as an array of its current
									// contents.
									webClient.DistributionService.CreateDistribution(distributionlistId, communicationchannelname, null, hasMainDossier, hasRelationDossier, url, individualDistributions.ToArray(), Guid.Empty, messageSource);

								}
								else
									throw new Exception(Properties.Resources.PostCommunicationChannelNotFound);
							}
						}
					}
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception e)
				{
					Utils.LogMessage(SiteCollectionUrl, "", "BelreLor.PerformDistributionWindow", "SaveDistribution: " + Properties.Resources.SaveMail_ErrorDistribution, e);
					ExceptionWindow.ShowException(e.Message, e);
				}
			}
		}

		/// <summary>
		/// Starts the save on a worker thread. It uploads the active document's file to the subject
		/// dossier. For relation dossiers it writes temporary copies of the document through a
		/// separate Word instance and uploads the data source. Completion goes back to the
		/// dispatcher through onFinished, which closes the dialog only when no error message was
		/// produced.
		/// </summary>
		private void SaveFileToDossiers()
		{
			Action<string, string, bool> onProgress = (title, msg, errorOccurred) =>
			{
				this.SetProgress(title, msg, errorOccurred);
			};

			Action<string, bool> onFinished = (msg, Error) =>
			{
				loadingGrid.Visibility = System.Windows.Visibility.Hidden;
				loadingLabel.Visibility = System.Windows.Visibility.Hidden;
				SetProgress("", msg, Error);

				// A null message means success: only then are the distribution, the navigation and
				// the dialog close performed, in that order.
				if (!Error)
				{
					if (registerDistributionSelector.CreateDistribution)
						SaveDistribution();

					Navigate();

					System.Windows.Window.GetWindow(this).DialogResult = true;
					System.Windows.Window.GetWindow(this).Close();
				}
			};

			Action closeWindow = () =>
			{
				System.Windows.Window.GetWindow(this).DialogResult = true;
				System.Windows.Window.GetWindow(this).Close();
			};

			loadingGrid.Visibility = Visibility.Visible;
			loadingLabel.Visibility = Visibility.Visible;

			Thread thread = new Thread(() =>
			{
				string result;
				// A new Word instance is created for this thread, and the finally block quits it
				// unless it was made visible.
				Microsoft.Office.Interop.Word.Application wordApplication = new Microsoft.Office.Interop.Word.Application();
				Microsoft.Office.Interop.Word.Document mergeDocument;

				object oFalse = false;
				object format = WdSaveFormat.wdFormatXMLDocument;
				object missing = Type.Missing;

				try
				{
					// The uploaded bytes come from the document's file on disk
					// (ActiveDocument.FullName), so unsaved edits in the open document are not
					// part of the upload.
					if (SubjectDossierDetail != null)
						Utils.SaveFile(SiteCollectionUrl, SubjectDossierDetail.Dossierpath, FileName, Utils.ConvertFileToBase64(ActiveDocument.FullName), SubjectDossierDetail.DocumentLibraryId, (NetworkCredential)Credentials, AuthCookie);
					result = null;

					Microsoft.Office.Interop.Word.Documents documents = wordApplication.Documents;
					documents.Add(ref missing, ref oFalse, ref missing, ref missing);

					// Relation destinations exist only when SaveToDossier was set and at least one
					// party dossier was found.
					if (SaveToRelationDossier && SaveDestinations.Count(sd => sd.IsRelationDossier) > 0)
					{
						Collection<string> filenames = new Collection<string>();

						foreach (var saveDestination in SaveDestinations.Where(sd => sd.IsRelationDossier))
						{
							try
							{
								// Without a data source location, no copy is made for this
								// destination and an error line is shown in the status list.
								if (!String.IsNullOrEmpty(DataSourceLocation))
								{
									object documentFileName = ActiveDocument.FullName;
									// The document is opened by path in the separate Word
									// instance, so the user's open document is not changed.
									mergeDocument = wordApplication.Documents.Open(ref documentFileName, ref missing, ref oFalse, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);

									try
									{
										// Each copy is saved to a new temporary file in XML
										// document format, and its name is collected in filenames.
										object fileName = Path.GetTempFileName();
										mergeDocument.SaveAs(ref fileName, ref format, ref missing, ref missing, ref oFalse, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
										mergeDocument.Close(ref oFalse, ref missing, ref missing);
										filenames.Add(fileName as string);
									}
									catch (Exception e)
									{
										Utils.LogMessage(SiteCollectionUrl, "", "BelreLor.PerformDistributionWindow", "SaveFileToDossiers: Er is een fout opgetreden bij het tijdelijk opslaan van het merge bestand.", e);
									}
								}
								else
								{
									this.Dispatcher.Invoke(
										DispatcherPriority.Normal,
										onProgress,
										null,
										Properties.Resources.SaveMail_DatasourceNotFound,
										true
									);
								}

							}
							catch (ThreadAbortException)
							{
							}
							catch (Exception e)
							{
								Utils.LogMessage(SiteCollectionUrl, "", "BelreLor.PerformDistributionWindow", "SaveFileToDossiers: " + Properties.Resources.SaveMail_ErrorMerging, e);
								this.Dispatcher.Invoke(
									DispatcherPriority.Normal,
									onProgress,
									null,
									Properties.Resources.SaveMail_ErrorMerging,
									true
								);

								// A merge failure for one destination sets the result message but
								// does not stop the loop over the remaining destinations.
								result = Properties.Resources.SaveMail_ErrorMerging;
							}
						}

						// The data source is uploaded only when a subject dossier exists; a
						// non-null return is an error message that becomes the result.
						string dataSourceError = SubjectDossierDetail != null ? SaveDataSource(onProgress, onFinished, SubjectDossierDetail.Dossierpath) : null;
						if (dataSourceError != null)
						{
							result = dataSourceError;
						}
						try
						{
							// Making Word visible here keeps the finally block from quitting it; a
							// new document is added so the instance stays open for the user.
							wordApplication.Visible = true;

							documents = wordApplication.Documents;
							documents.Add(ref missing, ref oFalse, ref missing, ref missing);
						}
						catch (Exception)
						{
						}



					}
					else
					{
						result = null;
					}
					// The second argument marks an error whenever a message is present.
					this.Dispatcher.Invoke(
						DispatcherPriority.Normal,
						onFinished,
						result,
						result != null
					);
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception e)
				{
					Utils.LogMessage(SiteCollectionUrl, "", "DossierSelectionFunction", "SaveFileToDossier: " + Properties.Resources.SaveMail_ErrorDefault, e);
					this.Dispatcher.Invoke(
						DispatcherPriority.Normal,
						onProgress,
						null,
						Properties.Resources.SaveMail_ErrorDefault,
						true
					);
					this.Dispatcher.Invoke(
						DispatcherPriority.Normal,
						onFinished,
						e.Message,
						true
					);
				}
				finally
				{
					// The Word started for this save is quit unless it was shown to the user.
					if (!wordApplication.Visible)
						wordApplication.Quit(ref oFalse, ref missing, ref missing);
				}
			});

			saveThread = thread;
			saveThread.Start();
		}

		/// <summary>
		/// Uploads the file at DataSourceLocation to the subject dossier under its own file name,
		/// then attaches it to the active document's mail merge via a drive-letter path. On an
		/// upload failure it already reports through onFinished; in either failure case it returns
		/// SaveMail_ErrorSavingDatasource, and null on success.
		/// </summary>
		private string SaveDataSource(Action<string, string, bool> onProgress, Action<string, bool> onFinished, string subjectDossierPath)
		{
			string msg = null;
			String webdavPathName = "";
			try
			{
				// FileShare.ReadWrite lets the file be read while another program still has it
				// open.
				using (System.IO.FileStream fileStream = System.IO.File.Open(DataSourceLocation, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
				{
					byte[] datasourceFile = new byte[fileStream.Length];
					// The whole file is read in one call, which limits the upload to files that
					// fit in a single byte array.
					fileStream.Read(datasourceFile, 0, (Int32)fileStream.Length);

					String fileAsBase64 = Convert.ToBase64String(datasourceFile);

					// The file name is the part after the last backslash; for example
					// "C:\data\list.xlsx" uploads as "list.xlsx".
					Utils.SaveFile(SiteCollectionUrl, SubjectDossierDetail.Dossierpath, DataSourceLocation.Substring(DataSourceLocation.LastIndexOf("\\") + 1), fileAsBase64, SubjectDossierDetail.DocumentLibraryId, (NetworkCredential)Credentials, AuthCookie);
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception e)
			{
				Utils.LogMessage(SiteCollectionUrl, "", "SaveMail", "SaveFileToDossier: " + Properties.Resources.SaveMail_ErrorSavingDatasource, e);
				this.Dispatcher.Invoke(
					DispatcherPriority.Normal,
					onProgress,
					null,
					Properties.Resources.SaveMail_ErrorSavingDatasource,
					true
				);
				this.Dispatcher.Invoke(
					DispatcherPriority.Normal,
					onFinished,
					e.Message,
					true
				);
				msg = Properties.Resources.SaveMail_ErrorSavingDatasource;
			}
			try
			{
				webdavPathName = subjectDossierPath.Substring(subjectDossierPath.IndexOf("/", subjectDossierPath.IndexOf("://") + 3) + 1);
				webdavPathName = Properties.Settings.Default.SaveMail_DatasourceDriveLetter + ":\\" + webdavPathName.Replace("/", "\\");

				object missing = Type.Missing;
				object readOnly = true;
				object oFalse = false;
				object oSQL_Query = "select * from [MergeData$]";
				// Opens the uploaded copy read-only as the merge data source under that drive
				// path, querying the "MergeData$" sheet; a missing trailing backslash is added
				// before the file name.
				ActiveDocument.MailMerge.OpenDataSource((webdavPathName.EndsWith("\\") ? webdavPathName + DataSourceLocation.Substring(DataSourceLocation.LastIndexOf("\\") + 1) : webdavPathName + "\\" + DataSourceLocation.Substring(DataSourceLocation.LastIndexOf("\\") + 1)), ref missing, ref readOnly, ref readOnly, ref readOnly, ref oFalse, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref oSQL_Query, ref missing, ref missing, ref missing);
			}
			catch (System.Runtime.InteropServices.COMException comException)
			{
				Utils.LogMessage(SiteCollectionUrl, "", "SaveMail", "SaveFileToDossier: " + Properties.Resources.SaveMail_DavPathError, comException);
				this.Dispatcher.Invoke(
					DispatcherPriority.Normal,
					onProgress,
					null,
					Properties.Resources.SaveMail_DavPathError,
					true
				);
				msg = Properties.Resources.SaveMail_ErrorSavingDatasource;
			}

			return msg;
		}

		/// <summary>
		/// Appends the message as a new line in the status block, in red for errors and black
		/// otherwise; an empty title leaves the loading label unchanged.
		/// </summary>
		void SetProgress(string title, string message, bool error)
		{
			if (!string.IsNullOrEmpty(title))
				loadingLabel.Content = title;

			Brush brush = error ? Brushes.Red : Brushes.Black;
			statusSaveMailTextBlock.Inlines.Add(new System.Windows.Documents.Run(message) { Foreground = brush });
			statusSaveMailTextBlock.Inlines.Add(new System.Windows.Documents.Run(Environment.NewLine));
		}

		private void ShowException(String msg)
		{
			ShowException(msg, null);
		}

		/// <summary>
		/// Shows the error modally, blocking until it is closed; the window is kept in
		/// exceptionWindow.
		/// </summary>
		private void ShowException(string msg, Exception exception)
		{
			exceptionWindow = new ExceptionWindow(msg, exception);
			exceptionWindow.ShowDialog();
		}

		/// <summary>
		/// Recomputes the file-name limit from the longest dossier path and re-runs the length rule
		/// by hand. A 100-character path gives 260 - 100 - 1 = 159, which is capped at 128; a
		/// 180-character path gives 79.
		/// </summary>
		private void UpdateRemainingCharactersCheck()
		{
			var length = 0;
			if (LengthValidationRule.DossierPaths != null && LengthValidationRule.DossierPaths.Count > 0)
			{
				var list = LengthValidationRule.DossierPaths.OrderByDescending(dp => dp.Length);
				length = list.First().Length;
			}

			// With no dossier paths the length is 0, giving 259, so the limit stays 128.
			int idx = 260;
			var remCharNewLength = idx - length - 1;
			if (remCharNewLength < 128)
				NumberOfCharacters = remCharNewLength;
			else
				NumberOfCharacters = 128;

			filenameSizeLabel.Content = filenameTextBox.Text.Length.ToString() + " / " + NumberOfCharacters.ToString();

			var ruleBinding = BindingOperations.GetBindingExpression(filenameTextBox, TextBox.TextProperty);
			// The rule is called directly because the limit changed while the text did not, so the
			// binding would not validate again by itself.
			var ruleValidationResult = this.LengthValidationRule.Validate(filenameTextBox, null);

			// The result is written into the binding's error state, which raises OnTextBoxError
			// and so enables or disables the execute button.
			if (!ruleValidationResult.IsValid)
				System.Windows.Controls.Validation.MarkInvalid(ruleBinding, new System.Windows.Controls.ValidationError(this.LengthValidationRule, ruleBinding, ruleValidationResult.ErrorContent, null));
			else
				System.Windows.Controls.Validation.ClearInvalid(ruleBinding);
		}
		#endregion

	}
}
