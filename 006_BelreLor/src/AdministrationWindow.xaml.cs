/*
 * Lets the user pick one of the administrations the portal reports for them, returning the choice
 * through the Selected properties and DialogResult. Loading the window starts a worker thread that
 * obtains credentials. It then calls the core service with either a session cookie or a user name
 * and marshals each outcome to the UI thread. No administrations closes with false, exactly one is
 * chosen automatically and closes with true, and several fill the combo box for the user.
 * SiteCollectionUrl has to be set before the window loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.ServiceModel;
using Welrero.CommunicationCentre;
using Welrero.CommunicationCentre.WebClients;
using Welrero.CommunicationCentre.WebClients.CoreServiceWS;
using BelreLor.Properties;

namespace BelreLor
{
    public partial class AdministrationWindow : Window
    {
        #region Instancevariables

        /// <summary>
        /// Worker started by LoadAdministrationsFromUser, kept so Window_Closing can abort it while
        /// it still runs.
        /// </summary>
        Thread loadAdministrationsThread;

        #endregion

        #region constructo
        public AdministrationWindow()
        {
            this.InitializeComponent();
            // The culture is fixed before InitGui reads the localised captions.
            global::BelreLor.Properties.Resources.Culture = new System.Globalization.CultureInfo(global::BelreLor.Properties.Settings.Default.UsedCulture);
            
            this.InitGui();
        }
        #endregion

        private void InitGui()
        {
            this.Title = global::BelreLor.Properties.Resources.AdministrationWindow_Title;
            this.administrationTitleLabel.Content = global::BelreLor.Properties.Resources.AdministrationWindow_SubTitle;
            this.administrationLabel.Content = global::BelreLor.Properties.Resources.AdministrationWindow_AdministrationLabel;
            this.cancelButton.Content = global::BelreLor.Properties.Resources.CancelButton;
            this.okButton.Content = global::BelreLor.Properties.Resources.OkButton;
            // The tab order runs combo box, OK button, cancel button.
            this.administrationComboBox.TabIndex = 1;
            this.okButton.TabIndex = 2;
            this.cancelButton.TabIndex = 3;

        }
        /// <summary>
        /// Every callback below touches controls or DialogResult, so the worker reaches them only
        /// through Dispatcher.Invoke. DialogResult can be set only when the window was opened with
        /// ShowDialog.
        /// </summary>
        private void LoadAdministrationsFromUser()
        {
            // Always hides the overlay. Only a cancelled credential prompt closes the window here,
            // with a false result.
            Action<Boolean> onFinished = new Action<Boolean>
            ( ( Boolean cancelled ) => {
                this.loadingGrid.Visibility = Visibility.Hidden;
				if( cancelled ) {
				    this.DialogResult = false;
				    this.Close();
				}
			});

            Action<Administration> addAdministration = new Action<Administration>
            ((Administration admin) =>
                {
                    this.administrationComboBox.Items.Add(admin);
                });

            // Copies the single administration into the properties, tells the user which one was
            // chosen, then closes with a true result. The user never sees the list.
            Action<Administration> onlyOneAdministration = new Action<Administration>
            ((Administration admin) =>
                {
                    this.SelectedAdministrationId = admin.Id;
                    this.SelectedAdministrationName = admin.Name;
                    this.SelectedAdministrationSubjectDossierUri = admin.SubjectDossierUri;
                    ExceptionWindow exceptionWindow = new ExceptionWindow(string.Format(global::BelreLor.Properties.Resources.AdministrationWindow_OneAdministration, this.SelectedAdministrationName));
                    exceptionWindow.ShowDialog();
                    this.DialogResult = true;
                    this.Close();
                });

            Action noAdministration = new Action
            (() =>
                {
                    ExceptionWindow exceptionWindow = new ExceptionWindow(global::BelreLor.Properties.Resources.AdministrationWindow_NoAdministration);
                    exceptionWindow.ShowDialog();
                    this.DialogResult = false;
                    this.Close();
                }
            );
            // Shows the error but leaves the window open.
            Action<String, Exception> onError = new Action<String, Exception>( ( String message, Exception exception ) => {
			    this.loadingGrid.Visibility = Visibility.Hidden;
				this.ShowException( message, exception );
			});
            bool userCancelled = false;
            // The list is emptied before loading, so items from an earlier run are not kept.
            this.administrationComboBox.Items.Clear();
            this.loadingGrid.Visibility = Visibility.Visible;

            // Created on the UI thread before the worker starts, then handed to GetCredentials.
            // GetCredentials sets userCancelled and yields either a cookie or a user name.
            CredentialsWindow credentialsWindow = new CredentialsWindow();
            ThreadStart start = delegate
            {
	            try {
					using (Welrero.CommunicationCentre.WebClients.WebClient client = new Welrero.CommunicationCentre.WebClients.WebClient(this.SiteCollectionUrl, true))
					{
                        string cookieToUse, user;
                        CredentialsWindow.GetCredentials(this.SiteCollectionUrl, this.SiteCollectionUrl, credentialsWindow, out userCancelled, out cookieToUse, out user);
                        if (userCancelled == false)
                        {
                            client.CoreService.GetType(); // reference the property in order to force the client to get instantiated, changes the communication-state...
                            client.CoreServiceClient.Open();
                            Administration[] administrations;
                            // Inside this scope, OperationContext.Current belongs to the client's
                            // channel, so the Cookie header set below goes out with the call made
                            // in the scope.
                            using (new OperationContextScope(client.CoreServiceClient.InnerChannel))
                            {
                                // With a non-empty cookie the service resolves the current user
                                // from the session. Without one, the user name from the
                                // credentials is passed instead.
                                if (!string.IsNullOrEmpty(cookieToUse))
                                {
                                    OperationContext.Current.SetOutgoingCookies(cookieToUse);
                                    administrations = client.CoreService.GetAdministrationsFromCurrentUser();
                                }
                                else
                                {
                                    administrations = client.CoreService.GetAdministrationsFromUsername(user);
                                }

                                if (administrations.Length == 0)
                                {
                                    this.Dispatcher.Invoke(noAdministration);
                                }
                                else if (administrations.Length == 1)
                                {
                                    this.Dispatcher.Invoke(onlyOneAdministration, administrations[0]);
                                }
                                else
                                {
                                    foreach (Administration admin in administrations)
                                    {
                                        // One Invoke per item adds them to the combo box in the
                                        // order the service returned them.
                                        this.Dispatcher.Invoke(addAdministration, admin);
                                    }
                                }
                            }
                        }
						// Reached after all three outcomes. With one or no administration the
						// window has already closed, and this only hides the overlay.
						this.Dispatcher.Invoke(onFinished, userCancelled);
					}
				}
                catch (ThreadAbortException)
                {

                }
	            catch (Exception ex) {
					// An abort from Window_Closing is caught by the empty handler above and never
					// reaches this path. Other failures are shown, then logged with the portal
					// URL.
					this.Dispatcher.Invoke(onError, String.Format(global::BelreLor.Properties.Resources.AdministrationWindow_LoadError, ex.Message), ex);
					Utils.LogMessage( this.SiteCollectionUrl, "", "AdministrationWindow", "Er is een fout opgetreden bij het ophalen van de administraties", ex );
                    Thread.Sleep(1000);
                    Thread.CurrentThread.Abort();
                    loadAdministrationsThread.Abort();
				}
            };
            this.loadAdministrationsThread = new Thread(start);
            this.loadAdministrationsThread.Start();
        }
        #region exception handling
		private void ShowException( string message, Exception exception ) {
			ExceptionWindow exceptionWindow = new ExceptionWindow( message, exception );
			exceptionWindow.ShowDialog();
		}
		#endregion

        #region public properties
        public Guid SelectedAdministrationId { get; set; }
        public string SelectedAdministrationName { get; set; }
        public string SelectedAdministrationSubjectDossierUri { get; set; }
        public string SiteCollectionUrl { get; set; }
        #endregion

        #region event handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadAdministrationsFromUser();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Only an Administration item counts as a choice; otherwise the error label is shown
            // and the dialog stays open.
            Administration admin = this.administrationComboBox.SelectedItem as Administration;
            if (admin != null)
            {
                this.SelectedAdministrationId = admin.Id;
                this.SelectedAdministrationName = admin.Name;
                this.SelectedAdministrationSubjectDossierUri = admin.SubjectDossierUri;
                this.DialogResult = true;
                this.Close();
                return;
            }
            else{
                this.errorLabel.Visibility = Visibility.Visible;
            }
        }
        #endregion

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Aborting stops a still-running worker from calling back into a closed window. The
            // worker's empty ThreadAbortException handler absorbs the abort.
            if(this.loadAdministrationsThread != null && this.loadAdministrationsThread.IsAlive)
            {
                this.loadAdministrationsThread.Abort();
            }
        }

        private void AdministrationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the error label in step with the selection, hiding it only while an
            // Administration is selected.
            if ((sender as ComboBox).SelectedItem is Administration)
            {
                this.errorLabel.Visibility = Visibility.Hidden;
            }
            else
            {
                this.errorLabel.Visibility = Visibility.Visible;
            }
        }
    }
}
