/*
 * Shows 0..100 as a percentage, for example 42 as "42 %", and each SPECIAL_* value as one frame
 * of a waiting indicator (".", "..", "...", "...."). Anything else shows as an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lorvalor.Client.DraraVex.ValueConverters
{
    public class PercentageConverter : IValueConverter
    {
        public const int SPECIAL_1 = -1;
        public const int SPECIAL_2 = -2;
        public const int SPECIAL_3 = -3;
        public const int SPECIAL_4 = -4;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int percent)) return string.Empty;
            if (percent >= 0 && percent <= 100) return percent + " %";
            if (percent <= SPECIAL_1 && percent >= SPECIAL_4) return new string('.', -percent);
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
