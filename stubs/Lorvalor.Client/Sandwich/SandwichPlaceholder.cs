// Stand-in for the kiosk client framework's host of a WinForms control inside WPF.
using System.Windows.Forms.Integration;

namespace Lorvalor.Client.Sandwich.WPF
{
    public class SandwichPlaceholder : WindowsFormsHost
    {
        public System.Windows.Forms.Control Content
        {
            get => Child;
            set => Child = value;
        }
    }
}
