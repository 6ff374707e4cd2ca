/*
 * A WPF dialog lets the user pick a server-side view for one business-object type, then fetches
 * that view's columns. When the selected distribution lists hold exactly one object type, it also
 * appends that type's characteristic columns. Loading the window starts a background thread that
 * fetches the view list and returns it to the UI thread through the Dispatcher. Each selection
 * starts another thread that fills ViewColumns, LoadedCharacteristics and
 * PeriodCharacteristicAvailable. SiteCollectionUrl, ViewType and SelectedDistributionLists are
 * read during these loads, so callers set them before showing the dialog and read the selection
 * after DialogResult is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls;
using Welrero.CommunicationCentre.WebClients;
using Welrero.CommunicationCentre.WebClients.ExportServiceWS;

namespace BelreLor
{
	/// <summary>
	/// Interaction logic for SelectViewWindow.xaml
	/// </summary>
	public partial class SelectViewWindow : WccWindow
	{
		#region Constructor

		private ManageCommonSettings manageCommonSettings;
		private Guid _administrationIdToFilter = Guid.Empty;
		private readonly object loadViewLock = new object();
		/// <summary>
		/// Incremented on the UI thread once per selection, and read by each load thread after it
		/// takes loadViewLock. A thread that finds a newer value returns without calling the
		/// service, so when selections pile up only the latest one waiting for the lock is loaded.
		/// </summary>
		private int loadViewVersion;

		/// <summary>
		/// The culture is assigned after InitializeComponent but before Loaded, so the resource
		/// strings that InitGui reads later come out in the configured language.
		/// </summary>
		public SelectViewWindow(string type)
		{
			manageCommonSettings = new ManageCommonSettings();
			this.ViewType = type;
			this.InitializeComponent();
			Properties.Resources.Culture = new System.Globalization.CultureInfo(Properties.Settings.Default.UsedCulture);
		}

		/// <summary>
		/// ViewType stays null here, so Loaded builds its type name from the namespace prefix alone
		/// unless a caller sets ViewType first.
		/// </summary>
		public SelectViewWindow()
		{
			manageCommonSettings = new ManageCommonSettings();
			this.InitializeComponent();
			Properties.Resources.Culture = new System.Globalization.CultureInfo(Properties.Settings.Default.UsedCulture);
		}

		#endregion Constructor

		#region Public Properties

		public string SelectedView { get; set; }
		public string SelectedViewName { get; set; }
		public List<string> ViewColumns { get; set; }
		public string ViewType { get; set; }
		public Guid AdministrationIdToFilter
		{
			get { return _administrationIdToFilter; }
			set { _administrationIdToFilter = value; }
		}
		public List<Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionList> SelectedDistributionLists { get; set; }
		public string SiteCollectionUrl { get; set; }
		public bool ViewHasCharacteristics { get; set; }
		public List<string> LoadedCharacteristics { get; set; }

		public bool PeriodCharacteristicAvailable { get; set; }
		public DateTime? SelectedDateForFiltering { get; set; }

		#endregion Public Properties

		#region Window Events

		private void SelectViewWindow_Loaded(object sender, RoutedEventArgs e)
		{
			var loadedViews = new List<ViewDetail>();
			// Runs on the UI thread after the worker has finished adding to loadedViews, so the
			// list is complete when it is bound. The stored default is applied after index 0 is
			// selected, so a saved choice can override the first entry.
			var onFinished = new Action(() =>
			{
				loadingGrid.Visibility = Visibility.Collapsed;
				okButton.IsEnabled = false;
				if (loadedViews != null)
				{
					viewComboBox.ItemsSource = loadedViews;
					if (loadedViews.Count > 0)
					{
						viewComboBox.SelectedIndex = 0;
						this.okButton.IsEnabled = true;
						Utils.LoadDefaultSelectedView(manageCommonSettings, viewComboBox, ViewType);
					}
				}
			});
			var onError = new Action<string, Exception>((message, exception) =>
			{
				loadingGrid.Visibility = Visibility.Collapsed;
				this.ShowException(message, exception);
			});

			this.InitGui();

			loadingGrid.Visibility = Visibility.Visible;
			// The service call runs off the UI thread, and controls are touched only through
			// Dispatcher.Invoke.
			var thread = new Thread(new ThreadStart(() =>
			{
				try
				{
					using (var webClient = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
					{
						
						// The type name is the fixed namespace prefix plus ViewType; for example,
						// ViewType "X" becomes
						// "Welrero.CommunicationCentre.Application.BusinessObjects.X".
						webClient.ExportService.GetSqlFunctionsForViews("Welrero.CommunicationCentre.Application.BusinessObjects." + ViewType).ToList().
						ForEach(view =>
						{
							var viewToDisplay = new ViewDetail(view);
							loadedViews.Add(viewToDisplay);
						});
						this.Dispatcher.Invoke(onFinished);
					}
				}
				catch (Exception ex)
				{
					// Invoke blocks until the modal exception window closes, and only then does
					// the worker abort itself.
					this.Dispatcher.Invoke(DispatcherPriority.Normal, onError, Properties.Resources.SelectViewWindow_LoadViewsError, ex);
					Thread.CurrentThread.Abort();
				}
			}));
			thread.Start();
		}
		#endregion Window Events

		#region Control Events

		/// <summary>
		/// Setting SelectedIndex in the load callback also raises this event, so the first view's
		/// details start loading without user action. An index of -1 clears the chosen view and any
		/// loaded columns.
		/// </summary>
		private void ViewComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (((ComboBox)sender).SelectedIndex != -1)
			{
				this.SelectedView = (((ComboBox)sender).SelectedItem as ViewDetail).View;
				this.LoadViewDetails(this.SelectedView);
			}
			else
			{
				this.SelectedView = "";
				if(ViewColumns != null)
				{
					ViewColumns.Clear();
				}
			}
			this.EnableOkButton();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			// The button is enabled only while SelectedView is non-empty, which in turn needs a
			// selected item, so the casts have an item to read.
			this.SelectedView = ((ViewDetail)((ComboBox)this.viewComboBox).SelectedItem).View;
			this.SelectedViewName = ((ViewDetail)((ComboBox)this.viewComboBox).SelectedItem).Name;
			Utils.SaveDefaultSelectedView(manageCommonSettings, viewComboBox, ViewType);
			// Setting DialogResult closes a window opened with ShowDialog, and callers read the
			// result properties after it returns true.
			Window.GetWindow(this).DialogResult = true;
			Window.GetWindow(this).Close();
		}
 		
		private void wccDatePicker_SelectedDateChanged(object sender)
		{
			this.SelectedDateForFiltering = ((wccDatePicker)sender).SelectedDate;
			this.EnableOkButton();
		}

		#endregion Control Events

		#region Private Methods

		private void InitGui()
		{
			this.Title = Properties.Resources.SelectViewWindow_WindowTitle;
			this.titleLabel.Content = Properties.Resources.SelectViewWindow_WindowTitle;
			this.descriptionTextBlock.Text = Properties.Resources.SelectViewWindow_descriptionLabel;
			this.viewLabel.Content = Properties.Resources.SelectViewWindow_viewLabel;
			this.okButton.Content = Properties.Resources.DLWindow_okButton;
			this.cancelButton.Content = Properties.Resources.CancelButton;
			this.periodCharacteristicsDatePicker.infoText = Properties.Resources.SelectSelectionWindow_periodCharacteristicsTextBlock;
			this.periodCharacteristicsDatePicker.SetCulture(Properties.Settings.Default.UsedCulture);
			// Filtering defaults to the current date, so OK is not blocked by a missing date when
			// a period characteristic appears.
			this.SelectedDateForFiltering = DateTime.Now;
			this.periodCharacteristicsDatePicker.SetDate(this.SelectedDateForFiltering);
			this.EnableOkButton();
		}

		private void EnableOkButton()
		{
			// For example, with a view chosen, PeriodCharacteristicAvailable true and no date, the
			// button stays disabled; once a date is picked, it is enabled.
			this.okButton.IsEnabled = !string.IsNullOrEmpty(this.SelectedView) && (!PeriodCharacteristicAvailable || this.SelectedDateForFiltering.HasValue);
		}

		private void LoadViewDetails(string view)
		{
			var onFinished = new Action(() =>
			{
				loadingGrid.Visibility = Visibility.Collapsed;
				this.EnableOkButton();
			});

			var onError = new Action<string, Exception>((message, exception) =>
			{
				loadingGrid.Visibility = Visibility.Collapsed;
				this.ShowException(message, exception);
			});

			this.loadingGrid.Visibility = Visibility.Visible;
			var version = Interlocked.Increment(ref loadViewVersion);

			var thread = new Thread(() =>
			{
				// The lock keeps two loads from writing ViewColumns and the characteristic
				// properties at the same time.
				lock (loadViewLock)
				{
				if (version != Thread.VolatileRead(ref loadViewVersion))
				{
					return;
				}
				try
				{
					using (var webClient = new Welrero.CommunicationCentre.WebClients.WebClient(this.SiteCollectionUrl, true))
					{
						ViewColumns = webClient.ExportService.GetSqlViewColumns(view).ToList();
						// LoadCharacteristics checks ViewColumns for "ObjectId", so it runs before
						// that column is removed below.
						LoadedCharacteristics = LoadCharacteristics();
						ViewHasCharacteristics = LoadedCharacteristics.Count > 0;
						// Characteristic names are appended after the view's own columns, keeping
						// the server's column order first.
						LoadedCharacteristics.ForEach(ch => { ViewColumns.Add(ch); });
						if(ViewColumns.Contains("ObjectId"))
						{
							ViewColumns.Remove("ObjectId");
						}
						this.Dispatcher.Invoke(onFinished);
					}
				}
				catch (Exception ex)
				{
					this.Dispatcher.Invoke(DispatcherPriority.Normal, onError, Properties.Resources.SelectViewWindow_LoadViewsError, ex);
					Thread.CurrentThread.Abort();
				}
				}

			});
			thread.Start();
		}

		/// <summary>
		/// Runs on the load thread and reaches periodCharacteristicsGrid only through the
		/// Dispatcher. The period grid and flag are reset first, so a previously selected view's
		/// state does not carry over.
		/// </summary>
		private List<string> LoadCharacteristics()
		{
			List<string> characteristicsList = null;
			this.Dispatcher.Invoke( GlobalResources.HideUIElement, this.periodCharacteristicsGrid);
			this.PeriodCharacteristicAvailable = false;
			var onError = new Action<string, Exception>((message, exception) =>
			{
				loadingGrid.Visibility = Visibility.Collapsed;
				this.ShowException(message, exception);
			});

			if (ViewColumns.Contains("ObjectId") && this.SelectedDistributionLists != null && this.SelectedDistributionLists.Count > 0)
			{
				var typeName = string.Empty;
				var typeNames = new List<string>();
				using (var webClient = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
				{
					foreach (var dl in this.SelectedDistributionLists)
					{
						typeNames = typeNames.Concat(webClient.DistributionService.GetTypesInDistributionList(dl).ToList()).ToList();
					}
				}
				// Characteristics are loaded only when every list yields the same single type. For
				// example, lists holding A and A give one type, while A and B give an empty name
				// and no characteristics.
				typeNames = typeNames.Distinct().ToList();
				typeName = typeNames.Count == 1 ? "Welrero.CommunicationCentre.Application.BusinessObjects." + typeNames.First() : string.Empty;
				if (!string.IsNullOrEmpty(typeName))
				{
					try
					{
						using (var webClient = new Welrero.CommunicationCentre.WebClients.WebClient(this.SiteCollectionUrl, true))
						{
							var characteristics = webClient.ExportService.GetCharacteristicColumns(typeName, System.Guid.Empty, this.AdministrationIdToFilter).ToList();
							// A period characteristic exists when any entry has a period value
							// that is neither empty nor "None".
							this.PeriodCharacteristicAvailable = characteristics.Where(cd => !string.IsNullOrEmpty(cd.CharacteristicValuePeriod) && 
							!cd.CharacteristicValuePeriod.Equals("None")).Count() > 0;
							if (this.PeriodCharacteristicAvailable)
							{
								this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.periodCharacteristicsGrid);
							}
							// Full names are returned in order of their group names.
							characteristicsList = characteristics.OrderBy(cd => cd.CharacteristicGroupName).Select(cd => cd.CharacteristicFullName).ToList();
						}
					}
					catch (Exception ex)
					{
						this.Dispatcher.Invoke(DispatcherPriority.Normal, onError, Properties.Resources.SelectViewWindow_LoadViewsError, ex);
						Thread.CurrentThread.Abort();
					}
				}
			}
			// An empty list is returned instead of null, so the caller can count and iterate
			// without checks.
			if (characteristicsList == null)
			{
				characteristicsList = new List<string>();
			}
			return characteristicsList;
		}

		/// <summary>
		/// ShowDialog is modal, so the calling thread waits until the user closes the error window.
		/// </summary>
		private void ShowException(string message, Exception exception)
		{
			ExceptionWindow exceptionWindow = new ExceptionWindow(message, exception);
			exceptionWindow.ShowDialog();
		}
		#endregion Private Methods
	}
}
