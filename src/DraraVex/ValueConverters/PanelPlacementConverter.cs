/*
 * Places the control panel and the page where ThemeManager sizes them: in columns for a "left" or
 * "right" KioskPanelPosition, else in rows. Gives the position (ControlPanelPosition or
 * ContentPosition) for the axis named by the parameter ("Row", "Column") and 0 for the other one;
 * for "Orientation" it gives the panel's orientation (vertical in columns).
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Lorvalor.Client.Module;

namespace Lorvalor.Client.DraraVex.ValueConverters
{
    public class PanelPlacementConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var position = ConfigManager.Cfg.KioskPanelPosition.ToLower();
            var inColumns = !ConfigManager.Cfg.HorizontalControlPanel && (position == "left" || position == "right");
            if ((string)parameter == "Orientation") return inColumns ? Orientation.Vertical : Orientation.Horizontal;
            return inColumns == ((string)parameter == "Column") ? value : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
