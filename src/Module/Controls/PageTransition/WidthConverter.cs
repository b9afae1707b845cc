/*
 * Halves the bound double, for example 1080 becomes 540. The input must be a boxed double, and
 * two-way bindings fail because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lorvalor.Client.Module.Controls.PageTransition
{
    /// <summary>
    /// Value Converter used to divide the Actual Width by 2
    /// </summary>
    public class WidthConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return (double)value / 2.0;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
