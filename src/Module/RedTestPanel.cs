/*
 * A WPF Control subclass with an empty constructor and no members of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lorvalor.Client.Module
{
    public class RedTestPanel : Control
    {
        public RedTestPanel()
        {
            
        }
    }   
}
