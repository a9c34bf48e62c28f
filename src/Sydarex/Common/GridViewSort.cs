/*
 * Registers an attached string property named PropertyName, defaulting to null, with static Get
 * and Set accessors so XAML can attach it to any DependencyObject; the class only stores and
 * returns the value.
 */
using System.Windows;

namespace Sydarex.Common
{
    class GridViewSort
    {
        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.RegisterAttached("PropertyName",
            typeof(string),
            typeof(GridViewSort),
            new UIPropertyMetadata(null));

        public static string GetPropertyName(DependencyObject o)
        {
            return o.GetValue(PropertyNameProperty) as string;
        }

        public static void SetPropertyName(DependencyObject o, string value)
        {
            o.SetValue(PropertyNameProperty, value);
        }
    }
}
