/*
 * Returns the bound double divided by 2, for example 300 becomes 150. The value must be a boxed
 * double or the unboxing cast throws, and binding back throws NotImplementedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lorvalor.Client.Module.Controls.PageTransition
{
    /// <summary>
    /// Value Converter used to divide the Actual Width or Height by 2
    /// This is used in animations to center shapes that have defined dimensions
    /// </summary>
    public class CenterConverter : IValueConverter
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
