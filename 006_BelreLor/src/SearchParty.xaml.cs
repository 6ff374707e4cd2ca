/*
 * Lets the user search for organizations or persons by name, number and place, filtered by address
 * type and, optionally, by one administration, and then returns the chosen party to the caller. A
 * search builds a query expression on a background thread, fetches matching business objects, and
 * passes them back to the UI thread. There they are turned into PartyDetail rows sorted by name.
 * Choosing a row fetches that party's full data into SelectedParty, which the OK button and a
 * double-click return through OnReturn. The radio buttons set selectedAddressType, which the
 * worker thread reads when it builds the place filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Interop;
using System.Threading;
using Welrero.CommunicationCentre.Foundation.Query;
using Expression = Welrero.CommunicationCentre.Foundation.Query.Expression;
using System.Xml.Linq;
using Welrero.CommunicationCentre.WebClients;
using Welrero.CommunicationCentre.WebClients.CoreServiceWS;

namespace BelreLor
{
	/// <summary>
	/// Interaction logic for SearchParty.xaml
	/// </summary>
	public partial class SearchParty : PageFunction<object>
	{
		/// <summary>
		/// Starts as Visit (enum value 0) until a radio button is checked.
		/// </summary>
		AddressTypeOptions selectedAddressType;
		private enum AddressTypeOptions
		{
			Visit = 0,
			Post = 1,
			Both = 2
		}

		/// <summary>
		/// Set when ScaleWindow returns true during a SizeChanged, so the next SizeChanged event is
		/// skipped once and the flag reset, instead of calling ScaleWindow again.
		/// </summary>
		bool resizedByScaleWindow = false;

		public SearchParty(bool searchOrg)
		{
			// Chooses the title, the name member (Name or ObjectName), the business object type
			// and which address is shown in the results.
			searchOrganization = searchOrg;

			InitializeComponent();
		}

		/// <summary>
		/// Guid.Empty means no administration filter is added to the query.
		/// </summary>
		Guid _administrationIdToFilter = Guid.Empty;
		public Guid AdministrationIdToFilter
		{
			get
			{
				return _administrationIdToFilter;
			}
			set
			{
				_administrationIdToFilter = value;
			}
		}

		bool searchOrganization = true;

		/// <summary>
		/// Full data of the selected row, or null after a failed fetch; OK returns it as is, even
		/// when null.
		/// </summary>
		Dictionary<string, object> SelectedParty
		{
			get;
			set;
		}

		/// <summary>
		/// Used for fetching, logging and the WebClient, so it must be set before a search or
		/// selection.
		/// </summary>
		public string SiteCollectionUrl
		{
			get;
			set;
		}

		void InitGui()
		{
			if (searchOrganization)
			{
				titleLabel.Content = this.Title = string.Format(Properties.Resources.SearchParty_titleLabel, Properties.Resources.SearchParty_Org);
			}
			else
			{
				titleLabel.Content = this.Title = string.Format(Properties.Resources.SearchParty_titleLabel, Properties.Resources.SearchParty_Pers);
			}
			searchCriteriaLabel.Content = Properties.Resources.SearchParty_searchCriteriaLabel;
			searchResultsLabel.Content = Properties.Resources.SearchParty_searchResultsLabel;
			nameLabel.Content = Properties.Resources.SearchParty_nameLabel;
			numberLabel.Content = Properties.Resources.SearchParty_numberLabel;
			placeLabel.Content = Properties.Resources.SearchParty_placeLabel;
			searchButton.Content = Properties.Resources.SearchParty_searchButton;
			cancelButton.Content = Properties.Resources.CancelButton;
			visitAddressRadioButton.Content = Properties.Resources.SearchParty_visitAddressRadioButton;
			postAddressRadioButton.Content = Properties.Resources.SearchParty_postAddressRadioButton;
			bothAddressRadioButton.Content = Properties.Resources.SearchParty_bothAddressRadioButton;

			loadingGrid.Visibility = Visibility.Hidden;

			mainScrollViewer.VerticalScrollBarVisibility = WccWindow.ScaleWindow(this) ? ScrollBarVisibility.Visible : ScrollBarVisibility.Hidden;
		}

		/// <summary>
		/// Reads the fixed keys Id, Number, Name and Address that the query view assigns. Id must
		/// hold a Guid string, and Number is parsed only when not null. Address is XML, and City
		/// comes from the "Plaats" attribute of the root's first descendant. First throws if the
		/// root has no descendant, and City stays null when the attribute is absent.
		/// </summary>
		PartyDetail ConstructPartyDetail(Dictionary<string, object> party)
		{
			PartyDetail pd = new PartyDetail();

			pd.Id = Guid.Parse(party["Id"] as string);

			if (party["Number"] != null)
			{
				pd.Number = int.Parse(party["Number"] as string);
			}

			pd.Name = (string)party["Name"];

			if (party["Address"] != null)
			{
				XAttribute attr = XDocument.Parse(party["Address"] as string).Root.Descendants().First().Attribute("Plaats");

				if (attr != null)
				{
					pd.City = attr.Value;
				}
			}

			return pd;
		}

		#region Handlers

		private void PageFunction_Loaded(object sender, RoutedEventArgs e)
		{
			InitGui();
		}

		private void PageFunction_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The first SizeChanged after ScaleWindow returned true only clears the flag.
			if (!resizedByScaleWindow)
			{
				if (WccWindow.ScaleWindow(this))
				{
					mainScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
					resizedByScaleWindow = true;
				}
				else
				{
					mainScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
				}
			}
			else
			{
				resizedByScaleWindow = false;
			}
		}

		private void SearchButton_Click(object sender, RoutedEventArgs e)
		{
			Dictionary<string, object>[] partiesFound = null;

			// At least one criterion must be filled in; otherwise the results and their count are
			// cleared without querying.
			if (!string.IsNullOrEmpty(nameTextBox.Text) || !string.IsNullOrEmpty(numberTextBox.Text) || !string.IsNullOrEmpty(placeTextBox.Text))
			{
				// Runs on the UI thread and treats a null result as empty. If more rows than
				// MaxResults come back, all are listed but the label shows the limit. For example,
				// with MaxResults 100 and 130 found, the label ends in "(100)" and an error window
				// opens.
				Action<Dictionary<string, object>[]> onFinished = new Action<Dictionary<string, object>[]>((foundParties) =>
				{
					List<PartyDetail> parties = new List<PartyDetail>();
					foreach (var objFound in foundParties ?? new Dictionary<string, object>[0])
					{
						parties.Add(ConstructPartyDetail(objFound));
					}
					resultsListBox.ItemsSource = parties.OrderBy(pd => pd.Name);

					loadingGrid.Visibility = Visibility.Hidden;

					if (parties.Count <= Properties.Settings.Default.MaxResults)
					{
						searchResultsLabel.Content = Properties.Resources.SearchParty_searchResultsLabel + " (" + parties.Count + ")";
					}
					else
					{
						searchResultsLabel.Content = Properties.Resources.SearchParty_searchResultsLabel + " (" + Properties.Settings.Default.MaxResults + ")";

						ExceptionWindow windowError = new ExceptionWindow(string.Format(Properties.Resources.SearchParty_ResultSetToBig, Properties.Settings.Default.MaxResults));
						windowError.ShowDialog();
					}
				});

				// Copied on the UI thread, because WPF controls cannot be read from the worker
				// thread.
				string name = nameTextBox.Text;
				string number = numberTextBox.Text;
				string place = placeTextBox.Text;


				loadingGrid.Visibility = Visibility.Visible;

				loadingTextBlock.Text = (Properties.Resources.SearchParty_progressLabel);
				Thread t = new Thread(() =>
				{
					try
					{
						using (var visitAddress = new ExpressionBuilder())
						{
							using (var filterAdministrationExpressionBuilder = new ExpressionBuilder())
							{
								using (var address = new ExpressionBuilder())
								{
									const string metadataTypename = "AddressType";

									// Persons are matched on ObjectName and organizations on Name.
									string namePropertyname = string.Empty;
									if (!searchOrganization)
									{
										namePropertyname = "ObjectName";
									}
									else
									{
										namePropertyname = "Name";
									}

									string addressTypeFilterValue = null;
									//Get the addresstype of the selected address
									switch (selectedAddressType)
									{
										case AddressTypeOptions.Visit:
											addressTypeFilterValue = "Bezoekadres";
											break;
										case AddressTypeOptions.Post:
											addressTypeFilterValue = "Postadres";
											break;
										default:
											//when both are selected no addresstype filter has to be applied
											break;
									}

									List<Expression> ands = new List<Expression>();
									Expression placeFilter = null;

									// Keeps only parties with an administration whose Id equals
									// the filter.
									if (AdministrationIdToFilter != Guid.Empty)
									{
										var identifierClause = filterAdministrationExpressionBuilder["Id"].Is(AdministrationIdToFilter);
										ands.Add(visitAddress["Administrations"].Exists(identifierClause));
									}

									if (name != string.Empty)
									{
										// Substring match: "jan" becomes "%jan%".
										ands.Add(visitAddress[namePropertyname].Like("%" + name + "%"));
									}


									if (number != string.Empty)
									{
										// A non-numeric number throws a FormatException, which
										// lands in the catch below.
										ands.Add(visitAddress["Number"].Is(Int32.Parse(number)));
									}

									// The Addresses collection must contain an address of the
									// chosen type (or either type for Both) whose ObjectName
									// contains the place.
									if (place != string.Empty)
									{
										//Create the filter expression base on the searchtype
										if (selectedAddressType == AddressTypeOptions.Both)
										{
											//when both are selected both addresstypes are accepted
											placeFilter = address[metadataTypename]["Name"].In(new string[] { "Bezoekadres", "Postadres" });
										}
										else
										{
											//apply the addresstype filter
											placeFilter = address[metadataTypename]["Name"].Is(addressTypeFilterValue);
										}
										// combine with expression that looks at the city filter
										placeFilter = (placeFilter as ILogicalExpressionBase).And(address["ObjectName"].Like("%" + place + "%"));

										placeFilter.Description = "Address";
										

										// add to the andExpressionBase
										ands.Add(visitAddress["Addresses"].Exists(placeFilter));
									}

									Expression visitQuery = ands[0];
									
									ands.RemoveAt(0);
									foreach (Expression ex in ands)
									{
										visitQuery = (visitQuery as ILogicalExpressionBase).And(ex);
									}

									visitQuery = (visitQuery as IOrderExpressionBase).OrderBy(visitAddress[namePropertyname]);

									visitAddress.Transience = Transience.All;


									// The four columns are renamed to Id, Number, Name and
									// Address, so ConstructPartyDetail can use fixed keys whatever
									// namePropertyname is.
									visitAddress.View.Add(visitAddress["Id"]);
									visitAddress.View.Add(visitAddress["Number"]);
									visitAddress.View.Add(visitAddress[namePropertyname]);

									// The displayed address is the visit address for organizations
									// and the postal address for persons, whatever radio button is
									// selected.
									placeFilter = address[metadataTypename]["Name"].Is(searchOrganization == true ? "Bezoekadres" : "Postadres");
									placeFilter.Description = "Address";
									visitAddress.View.Add((visitAddress["Addresses"].SelectWhere(placeFilter)["AddressElements"]));

									visitAddress.View[0].Expression.Name = "Id";
									visitAddress.View[1].Expression.Name = "Number";
									visitAddress.View[2].Expression.Name = "Name";
									visitAddress.View[3].Expression.Name = "Address";

									partiesFound = Utils.FetchBusinessObjects(SiteCollectionUrl, searchOrganization ? "Organization" : "Person", visitQuery);
								}
							}
						}
					}
					catch (Exception ex)
					{
						// partiesFound stays null here, so onFinished still runs below and shows
						// an empty list.
						Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SearchParty", "SearchButton_Click:" + Properties.Resources.ErrorLoadingParties, ex);
						this.Dispatcher.Invoke(new Action(() => new ExceptionWindow(Properties.Resources.ErrorLoadingParties).ShowDialog()));
					}

					// Runs after both success and failure, so the loading grid is always hidden
					// again.
					this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, partiesFound);
				});

				t.Start();
			}
			else
			{
				resultsListBox.ItemsSource = null;
				searchResultsLabel.Content = Properties.Resources.SearchParty_searchResultsLabel;
			}
		}

		private void AddressRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			// Any button other than the visit and postal ones selects Both.
			switch ((sender as RadioButton).Name)
			{
				case "visitAddressRadioButton":
					selectedAddressType = AddressTypeOptions.Visit;
					break;
				case "postAddressRadioButton":
					selectedAddressType = AddressTypeOptions.Post;
					break;
				default:
					selectedAddressType = AddressTypeOptions.Both;
					break;
			}
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			OnReturn(new ReturnEventArgs<object>(SelectedParty));
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			OnReturn(new ReturnEventArgs<object>(null));
		}

		/// <summary>
		/// Returns only when fetching the clicked party succeeded.
		/// </summary>
		private void ResultsListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			SetSelectedParty();

			if (SelectedParty != null)
			{
				OnReturn(new ReturnEventArgs<object>(SelectedParty));
			}
		}

		private void ResultsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetSelectedParty();
		}

		/// <summary>
		/// Does nothing when no row is selected, so SelectedParty keeps its earlier value.
		/// Otherwise it fetches the full Party record whose Id matches the row's Guid and takes the
		/// first result. An empty result throws, which leads to the catch path: SelectedParty is
		/// cleared and OK is disabled. On success OK is enabled, and the search button stops being
		/// the default button that Enter triggers.
		/// </summary>
		void SetSelectedParty()
		{
			if (resultsListBox.SelectedIndex != -1)
			{
				PartyDetail rsd = resultsListBox.SelectedItem as PartyDetail;
				try
				{
					using (WebClient webClient = new WebClient(SiteCollectionUrl, true))
					{
						SelectedParty = webClient.CoreService.FetchBusinesObjectData("Party", 
						@"
							<?xml version=""1.0"" encoding=""utf-16""?>
							<Query QueryType=""Welrero.CommunicationCentre.Application.BusinessObjects.Party, TalvoLix.Application.BusinessObjects"" QueryLocation=""DataStore"" Transience=""All"" xmlns=""http://www.welrero.nl/schemas/expression/2007"">
								<CompareRelationExpression Operator=""Is"">
									<LeftHandSide>
										<CriterionExpression Member=""Id"" />
									</LeftHandSide>
									<RightHandSide>
										<ConstantExpression Type=""System.Guid"" Value=""" + rsd.Id.ToString() + @""" />
									</RightHandSide>
								</CompareRelationExpression>
							</Query>", false, RetrievalMethod.DataStore).ToList()[0];
						okButton.IsEnabled = true;
						searchButton.IsDefault = false;
					}
				}
				catch (Exception ex)
				{
					Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SearchParty", "SetSelectedParty:" + Properties.Resources.ErrorLoadingParties, ex);
					new ExceptionWindow(Properties.Resources.ErrorLoadingParties).ShowDialog();
					SelectedParty = null;
					okButton.IsEnabled = false;
				}
			}
		}

		#endregion

		/// <summary>
		/// Row bound to the results list; Number stays 0 and City stays null when the fetched data
		/// lacks them.
		/// </summary>
		private class PartyDetail
		{
			public PartyDetail()
			{ }

			public Guid Id
			{
				get;
				set;
			}

			public int Number
			{
				get;
				set;
			}

			public string Name
			{
				get;
				set;
			}

			public string City
			{
				get;
				set;
			}
		}
	}
}
