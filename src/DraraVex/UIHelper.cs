/*
 * Gives a derived control the style its base type has in the resources.
 */
using System.Windows;

namespace Lorvalor.Client.DraraVex
{
    public static class UIHelper
    {
        public static void SetInheritedStyle(FrameworkElement element)
        {
            if (element.Style != null) return;
            if (element.TryFindResource(element.GetType().BaseType) is Style style)
                element.Style = style;
        }
    }
}
