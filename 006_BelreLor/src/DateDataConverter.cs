/*
 * One-way binding converter that shows a DateTime as day-month-year text. For example, day 7 of
 * month 4 becomes "07-04-" plus the four-digit year. DateTime.MinValue is shown as "-". The bound
 * value must be a DateTime, or unboxing throws. ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace BelreLor
{
    class DateDataConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string tempString = "";
            DateTime dateTime = (DateTime)value;

            if (dateTime.Equals(DateTime.MinValue))
            {
                tempString = "-";
            }
            else
            {
                tempString = dateTime.ToString("dd-MM-yyyy");
            }

            return tempString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
