/*
 * Lets XAML assign a whole InputBindingCollection to an element through an attached property. Each
 * time the value changes, the element's own InputBindings are replaced by the contents of the new
 * collection.
 */
using System.Collections;
using System.Windows;
using System.Windows.Input;

namespace Lorvalor.Client.Module.Behavior
{
    public class InputBindingsAttach
    {
        // Using a DependencyProperty as the backing store for InputBindings.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InputBindingsProperty =
            DependencyProperty.RegisterAttached(
                "InputBindings",
                typeof (InputBindingCollection),
                typeof (InputBindingsAttach),
                new FrameworkPropertyMetadata(
                    new InputBindingCollection(),                          
                    delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
                        {
                            var element = sender as UIElement;
                            if (element == null) return;

                            // Remove existing bindings
                            element.InputBindings.Clear();

                            // Add the newly set bindings
                            element.InputBindings.AddRange((ICollection) e.NewValue);
                        }
                    )
                );

        public static InputBindingCollection GetInputBindings(UIElement element)
        {
            return (InputBindingCollection) element.GetValue(InputBindingsProperty);
        }

        public static void SetInputBindings(UIElement element, InputBindingCollection inputBindings)
        {
            element.SetValue(InputBindingsProperty, inputBindings);
        }
    }
}
