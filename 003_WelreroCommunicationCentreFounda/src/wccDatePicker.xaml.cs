/*
 * A date picker with an explanatory text above it. SelectedDateChanged is raised when the user
 * picks or clears a date, not when the caller sets one with SetDate. SetCulture makes the picker
 * show dates the way the given culture writes them.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    public partial class wccDatePicker : UserControl
    {
        public delegate void SelectedDateChangedEventHandler(object sender);

        /// <summary>
        /// True while SetDate changes the date, so that change is not reported.
        /// </summary>
        private bool settingDate;

        public wccDatePicker()
        {
            InitializeComponent();
        }

        public event SelectedDateChangedEventHandler SelectedDateChanged;

        public DateTime? SelectedDate
        {
            get
            {
                return datePicker.SelectedDate;
            }
        }

        /// <summary>
        /// Text shown above the date.
        /// </summary>
        public string infoText
        {
            get
            {
                return infoTextBlock.Text;
            }
            set
            {
                infoTextBlock.Text = value;
            }
        }

        public void SetDate(DateTime? date)
        {
            settingDate = true;
            try
            {
                datePicker.SelectedDate = date;
            }
            finally
            {
                settingDate = false;
            }
        }

        public void SetCulture(string culture)
        {
            try
            {
                Language = XmlLanguage.GetLanguage(culture);
            }
            catch
            {
            }
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!settingDate && SelectedDateChanged != null)
            {
                SelectedDateChanged(this);
            }
        }
    }
}
