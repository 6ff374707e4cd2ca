/*
 * A WPF user control that lets a user choose where a registered item goes: into dossiers at all,
 * into a relation dossier, or into a subject dossier picked in an embedded dossier selector. The
 * host sets SiteCollectionUrl, AdministrationIdToFilter, Credentials and FileName, and
 * InitDossiersGrid pushes them into the selector when the control loads or Refresh is called. The
 * checkbox and radio button handlers, and selection changes in the selector, each raise
 * DistributionChoiceChanged with a new args object describing the choice. Errors from the selector
 * are forwarded through PortalStructureError. The TestDistribution and AlwaysSaveToDossier setters
 * update the enabled state of the controls immediately.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.Properties;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    /// <summary>
    /// WccRegisterDistributionSelector
    /// </summary>
    public partial class WccRegisterDistributionSelector : UserControl
    {
        /// <summary>
        /// Signature of PortalStructureError, which carries the exception reported by the embedded
        /// dossier selector or built by this control.
        /// </summary>
        public delegate void PortalStructureEventHandler(object sender, Exception e);
        /// <summary>
        /// Each handler fills only the fields it knows about, so the fields it leaves unset keep
        /// the false or empty defaults set in the constructor.
        /// </summary>
        public class DistributionChoiceEventArgs : EventArgs
        {
            public DistributionChoiceEventArgs()
            {
                this.SaveToDossiersChecked = false;
                this.SaveToRelationChecked = false;
                this.SaveToSubjectChecked = false;
                this.SaveToSubjectDossierPath = String.Empty;
            }
            public bool SaveToDossiersChecked { get; set; }
            public bool SaveToRelationChecked { get; set; }
            public bool SaveToSubjectChecked { get; set; }
            public String SaveToSubjectDossierPath { get; set; }
        }
        public delegate void DistributionEventHandler(object sender, DistributionChoiceEventArgs e);
        public String SiteCollectionUrl { get; set; }
        public Guid AdministrationIdToFilter { get; set; }
        public ICredentials Credentials { get; set; }
        /// <summary>
        /// Backing fields let the setters below touch the controls only when the value really
        /// changes.
        /// </summary>
        private bool _testDistribution;
        private bool _alwaysSaveToDossier;
        public bool SaveToRelationDossier { get; set; }
        public Uri SaveToSubjectDossierPath { get; set; }
        public bool CreateDistribution { get; set; }
        public bool TestDistribution
        {
            get { return _testDistribution; }
            set
            {
                if (_testDistribution != value)
                {
                    _testDistribution = value;
                    // The selector is enabled only outside a test distribution and while the
                    // subject radio button is checked, where a null IsChecked counts as unchecked.
                    subjectDossierSelector.IsEnabled = !_testDistribution && (saveToSubjectRadioButton.IsChecked.HasValue && saveToSubjectRadioButton.IsChecked.Value);
                }
            }
        }
        public bool AlwaysSaveToDossier
        {
            get { return _alwaysSaveToDossier; }
            set
            {
                if (_alwaysSaveToDossier != value)
                {
                    _alwaysSaveToDossier = value;
                    // The chained assignment sets both checkboxes to the same value. When true
                    // they are locked checked, and when false they are unchecked and enabled
                    // again.
                    saveToDossiersCheckBox.IsChecked = recordCheckBox.IsChecked = _alwaysSaveToDossier;
                    recordCheckBox.IsEnabled = saveToDossiersCheckBox.IsEnabled = !_alwaysSaveToDossier;
                }
            }
        }
        public String FileName { get; set; }

        public DossierDetails SelectedDossier {
            get { return this.subjectDossierSelector.SelectedDossier; }
        }
        public WccRegisterDistributionSelector()
        {
            InitializeComponent();
            this.subjectDossierSelector.PortalLoadError += new PortalLoadError(SubjectDossierSelector_PortalLoadError);
            this.subjectDossierSelector.PortalError += new PortalError(SubjectDossierSelector_PortalError);
            this.subjectDossierSelector.DossierSelectionChanged += new DossierEventHandler(SubjectDossierSelector_DossierSelectionChanged);
        }

        private void WccRegisterDistributionSelector_Loaded(object sender, RoutedEventArgs e)
        {
            InitDossiersGrid();
        }

        /// <summary>
        /// Raised when there is an error loading the portal structure
        /// </summary>
        public event PortalStructureEventHandler PortalStructureError;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected virtual void OnPortalStructureErrorError(Exception e)
        {
            if (PortalStructureError != null)
                PortalStructureError(this, e);
        }

        /// <summary>
        /// Raised when there is an error when querying the portal structure
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SubjectDossierSelector_PortalLoadError(object sender, Exception e)
        {
            OnPortalStructureErrorError(e);
        }

        /// <summary>
        /// Raised when there is an error occurring that needs to have an alert shown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SubjectDossierSelector_PortalError(object sender, Exception e)
        {
            OnPortalStructureErrorError(e);
        }

        /// <summary>
        /// Raised when the user makes a change to the selected dossier
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SubjectDossierSelector_DossierSelectionChanged(object sender, DossierArgs e)
        {
            // Turns the selected dossier into SaveToSubjectDossierPath, checks its length, and
            // then reports the choice.
            if (this.subjectDossierSelector.SelectedDossier != null)
            {
                try
                {
                    // The Uri constructor throws on a relative or malformed path. The catch clears
                    // the path and reports the resource message and the original message joined by
                    // "|".
                    SaveToSubjectDossierPath = new Uri(this.subjectDossierSelector.SelectedDossier.Path);
                }
                catch (Exception err)
                {
                    SaveToSubjectDossierPath = null;
                    OnPortalStructureErrorError(new Exception(Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.Properties.Resources.WccRegisterDistributionSelector_SelectedDossierUriError + "|" + err.Message));
                }
            }
            else
                SaveToSubjectDossierPath = null;
            // check path length, show errors message
            if (SaveToSubjectDossierPath != null)
            {
                // FileName must be non-null here. For example, a 200-character path and a
                // 56-character file name give 200 + 56 + 5 = 261, which is over 260, so the error
                // label and image are shown and the path is cleared.
                var isBadPath = (SaveToSubjectDossierPath.ToString().Length + FileName.Length + 5) > 260;
                pathErrorLabel.Visibility = isBadPath ? Visibility.Visible : Visibility.Collapsed;
                pathErrorImage.Visibility = isBadPath ? Visibility.Visible : Visibility.Collapsed;
                if (isBadPath)
                {
                    this.SaveToSubjectDossierPath = null;
                }
            }
            // No event is raised while the relation radio button is checked. Otherwise
            // SaveToSubjectChecked reflects whether a usable path survived the checks above.
            if (!SaveToRelationDossier)
            {
                var args = new DistributionChoiceEventArgs() { SaveToDossiersChecked = true };
                args.SaveToSubjectChecked = SaveToSubjectDossierPath != null;
                args.SaveToSubjectDossierPath = SaveToSubjectDossierPath != null ? SaveToSubjectDossierPath.ToString() : String.Empty;
                OnDistributionChoiceChanged(args);
            }
        }

        public event DistributionEventHandler DistributionChoiceChanged;

        protected virtual void OnDistributionChoiceChanged(DistributionChoiceEventArgs e)
        {
            if (DistributionChoiceChanged != null)
                DistributionChoiceChanged(this, e);
        }

        private void SaveToDossiersCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // A three-state null IsChecked counts as unchecked.
            var criteria = (sender as CheckBox).IsChecked.HasValue && (sender as CheckBox).IsChecked.Value;
            if (!criteria)
            {
                // Unchecking the main checkbox also clears both destination choices, so no
                // destination stays selected without saving to dossiers.
                saveToRelationRadioButton.IsChecked = false;
                saveToSubjectRadioButton.IsChecked = false;
            }
            // Only SaveToDossiersChecked is set, so the radio button fields go out as false.
            OnDistributionChoiceChanged(new DistributionChoiceEventArgs() { SaveToDossiersChecked = criteria});
        }

        private void SaveToSubjectRadioButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            var criteria = (sender as RadioButton).IsChecked.HasValue && (sender as RadioButton).IsChecked.Value;
            // The selector is reloaded on every change of the radio button, whether it became
            // checked or unchecked.
            this.subjectDossierSelector.IsEnabled = criteria && !TestDistribution;
            this.subjectDossierSelector.LoadDossierSelector();
            OnDistributionChoiceChanged(new DistributionChoiceEventArgs() { SaveToDossiersChecked = true, SaveToSubjectChecked = criteria });
        }

        private void SaveToRelationRadioButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // This value also gates the event raised in
            // SubjectDossierSelector_DossierSelectionChanged.
            SaveToRelationDossier = (sender as RadioButton).IsChecked.HasValue && (sender as RadioButton).IsChecked.Value;
            OnDistributionChoiceChanged(new DistributionChoiceEventArgs() { SaveToDossiersChecked = true, SaveToRelationChecked = SaveToRelationDossier });
        }

        private void RecordCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Only CreateDistribution is updated here, and no DistributionChoiceChanged event is
            // raised.
            CreateDistribution = (sender as CheckBox).IsChecked.HasValue && (sender as CheckBox).IsChecked.Value;
        }

        /// <summary>
        /// An unknown culture name makes the CultureInfo constructor throw. The empty catch then
        /// keeps the previous resource culture. Labels pick up the culture only when
        /// InitDossiersGrid runs again, for example through Refresh.
        /// </summary>
        public void SetCulture(string culture)
        {
            try
            {
                Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.Properties.Resources.Culture =
                    new System.Globalization.CultureInfo(culture);
            }
            catch
            {
            }
        }


        /// <summary>
        /// Runs on Loaded and on Refresh, so the host properties must be set before either one.
        /// </summary>
        private void InitDossiersGrid()
        {
            saveToDossiersCheckBox.Content = Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.Properties.Resources.WccRegisterDistributionSelector_SaveToDossiersCheckBox;
            saveToDossierLabel.Content = Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.Properties.Resources.WccRegisterDistributionSelector_SaveToDossierLabel;
            saveToSubjectRadioButton.Content = Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.Properties.Resources.WccRegisterDistributionSelector_SaveToSubjectRadioButton;
            saveToRelationRadioButton.Content = Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.Properties.Resources.WccRegisterDistributionSelector_SaveToRelationRadioButton;
            pathErrorLabel.Content = Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.Properties.Resources.WccRegisterDistributionSelector_PathErrorLabel;

            this.subjectDossierSelector.UseCustomProgressbar = false;
            // Guid.Empty is passed as an empty string rather than as its all-zero text.
            this.subjectDossierSelector.AdministrationIdForFiltering = !AdministrationIdToFilter.Equals(Guid.Empty) ? AdministrationIdToFilter.ToString() : "";
            this.subjectDossierSelector.SiteCollectionUrl = SiteCollectionUrl;
            // The same URL is given to the selector as both the site collection and the portal.
            this.subjectDossierSelector.Portal = SiteCollectionUrl;
            // Credentials must be a NetworkCredential whenever it is non-null, or this cast throws
            // InvalidCastException.
            this.subjectDossierSelector.UserId = Credentials != null ? ((NetworkCredential)Credentials).UserName : String.Empty;

            // Every init disables the selector and hides the path error, whatever the current
            // radio button state, until the subject radio button's handler enables the selector
            // again.
            this.subjectDossierSelector.IsEnabled = false;
            pathErrorLabel.Visibility = Visibility.Collapsed;
            pathErrorImage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Re-applies resources and host properties to the selector, for example after SetCulture
        /// or after the host changes its properties.
        /// </summary>
        public void Refresh()
        {
            InitDossiersGrid();
        }
    }
}
