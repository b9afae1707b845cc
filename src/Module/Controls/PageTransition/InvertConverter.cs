/*
 * Negates a bound double, for example 120 becomes -120. Non-double values fail the cast, and
 * ConvertBack throws NotImplementedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lorvalor.Client.Module.Controls.PageTransition
{
    class InvertConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return -(double)value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
