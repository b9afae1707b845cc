/*
 * Returns a quarter of the bound double, for example 400 becomes 100. Only a boxed double passes
 * the cast, and the conversion works one way, because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lorvalor.Client.Module.Controls.PageTransition
{
    /// <summary>
    /// Value Converter used to divide the Actual Height by 4
    /// </summary>
    public class HeightConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return (double)value / 4.0;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
