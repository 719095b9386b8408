/*
 * Declares an attached property that holds a Geometry on any UIElement, with static get and set
 * accessors. It defaults to null, and the getter returns null for any stored value that isn't a
 * Geometry.
 */
using System.Windows;
using System.Windows.Media;

namespace Galbetor.UI.KeyLayout
{
    public class ButtonBorderPathGeometryExtension
    {
        public static readonly DependencyProperty BorderPathGeometryToggleProperty =
            DependencyProperty.RegisterAttached("BorderPathGeometry", typeof(Geometry),
            typeof(ButtonBorderPathGeometryExtension), new PropertyMetadata(null));

        public static void SetBorderPathGeometry(UIElement element, Geometry value)
        {
            element.SetValue(BorderPathGeometryToggleProperty, value);
        }

        public static Geometry GetBorderPathGeometry(UIElement element)
        {
            return element.GetValue(BorderPathGeometryToggleProperty) as Geometry;
        }
    }
}
