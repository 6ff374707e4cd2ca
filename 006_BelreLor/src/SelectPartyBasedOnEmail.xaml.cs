/*
 * Shows a modal list of candidate parties as radio buttons and returns the dictionary of the one
 * the user clicks, or null when the window closes without a choice. ShowWindow creates the window
 * on the given dispatcher's thread, or the calling thread when none is given, then on the window's
 * own dispatcher fills PartiesToSelectFrom and EmailAdress before ShowDialog. Those properties
 * must be set first because the Loaded handler reads them to build the prompt and one radio button
 * per party. Checking a radio button looks the party up by its Guid Id, sets SelectedParty and
 * ends the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welrero.CommunicationCentre.Foundation;

namespace BelreLor
{
    /// <summary>
    /// Interaction logic for SelectPartyBasedOnEmail.xaml
    /// </summary>
    public partial class SelectPartyBasedOnEmail : WccWindow
    {
        public SelectPartyBasedOnEmail()
        {
            InitializeComponent();
            // Assigns the culture of the shared resource class, so later resource lookups,
            // including the texts set in InitGui, use the configured language.
            Properties.Resources.Culture =
              new CultureInfo(Properties.Settings.Default.UsedCulture);
        }

        #region public properties

        /// <summary>
        /// Each entry must hold a boxed Guid under the key "Id"; ConstructPartyGrid and
        /// PartyRadioButton_Checked both cast it, so a missing key or another type throws.
        /// </summary>
        public List<Dictionary<string, object>> PartiesToSelectFrom { get; set; }

        public Dictionary<string, object> SelectedParty { get; private set; }

        public string EmailAdress { get; set; }

        public string SiteCollectionUrl { get; set; }

        #endregion

        #region private methods
        /// <summary>
        ///  Initializes the Gui.
        /// </summary>
        private void InitGui()
        {
            // set title
            this.Title = Properties.Resources.SelectPartyBasedOnEmail_Title;
            selectPartyTextBlock.Text = string.Format(Properties.Resources.SelectPartyBasedOnEmail_SelectPartyTextBlock, EmailAdress);
            titleLabel.Content = Properties.Resources.SelectPartyBasedOnEmail_Title;

            ConstructPartyGrid();
        }

        private void ConstructPartyGrid()
        {
            // A null or empty list leaves the grid empty, so the user can only close the window,
            // and ShowWindow then returns null.
            if (PartiesToSelectFrom != null
                && PartiesToSelectFrom.Count > 0)
            {
                PartiesToSelectFrom.ForEach(party =>
                {
                    // Offsets come from the children already added: in an empty grid the first
                    // button sits at top 0, the second at 20, the third at 40, and the 15-high
                    // buttons leave a 5-pixel gap.
                    int top = partyGrid.Children.Count * 20;
                    var radioButton = new System.Windows.Controls.RadioButton();
                    radioButton.Margin = new System.Windows.Thickness(5, top, 0, 0);
                    radioButton.Height = 15;
                    radioButton.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    radioButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    // One shared group name makes the buttons mutually exclusive.
                    radioButton.GroupName = "resultRadioButtonGroup";
                    radioButton.Checked += PartyRadioButton_Checked;
                    radioButton.Content = Utils.GetStringRepresentationForParty(party);
                    radioButton.Tag = (Guid)party["Id"];

                    partyGrid.Children.Add(radioButton);
                });
            }
        }




        #endregion

        #region public methods

        public static Dictionary<string, object> ShowWindow(List<Dictionary<string, object>> parties, string address, string siteCollectionUrl, System.Windows.Threading.Dispatcher dispatcher)
        {
            SelectPartyBasedOnEmail selectPartyBasedOnEmailWindow = null;
            System.Action init = () => { selectPartyBasedOnEmailWindow = new SelectPartyBasedOnEmail(); };
            if (dispatcher == null)
            {
                selectPartyBasedOnEmailWindow = new SelectPartyBasedOnEmail();
            }
            else
            {
                dispatcher.Invoke(init);
            }
            // Runs on the window's owning thread and blocks the caller until the dialog closes;
            // Invoke returns the delegate's result as object, hence the cast.
            var selectedParty = (Dictionary<string, object>)
                selectPartyBasedOnEmailWindow.Dispatcher.Invoke(
                    new Func<List<Dictionary<string, object>>, Dictionary<string, object>>((pl) =>
                    {
                        Dictionary<string, object> selectedPerson = null;
                        selectPartyBasedOnEmailWindow.PartiesToSelectFrom = pl;
                        selectPartyBasedOnEmailWindow.EmailAdress = address;
                        selectPartyBasedOnEmailWindow.SiteCollectionUrl = siteCollectionUrl;
                        var result = selectPartyBasedOnEmailWindow.ShowDialog();
                        // ShowDialog yields false when the window is closed without a choice, so
                        // only a checked button, which sets DialogResult to true, returns a party.
                        if (result.HasValue && result.Value)
                        {
                            selectedPerson = selectPartyBasedOnEmailWindow.SelectedParty;
                        }

                        return selectedPerson;
                    }),
                    parties);

            return selectedParty;

        }

        #endregion

        #region Eventhandlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitGui();
        }



        private void PartyRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            Guid selectedId = (Guid)((sender as RadioButton).Tag);
            // Matches on Id, so when Ids repeat the first matching party is returned.
            this.SelectedParty = PartiesToSelectFrom.FirstOrDefault(p => ((Guid)p["Id"]).Equals(selectedId));
            this.DialogResult = true;
            Close();
        }

        #endregion

    }
}
