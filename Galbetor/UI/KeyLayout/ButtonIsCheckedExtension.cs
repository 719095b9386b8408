/*
 * Stores on/off state for each key button as WPF attached bool properties, so the layout view can
 * read and write it without the button declaring any. Each flag pairs a registered property with a
 * Set/Get extension pair that stores the value through SetValue and reads it back with a bool
 * cast. In KeyboardLayoutView_KB, EnableMouseSelection is copied into EnableToggle. A drag box
 * sets IsPreviewChecked only on keys whose EnableToggle is true, and SelectedFinished clears it
 * again. Each flag is stored per element, so writing one flag on one key changes nothing else.
 */
using System.Windows;

namespace Galbetor.UI.KeyLayout
{
    /// <summary>
    /// Attached bool flags on key buttons, all false by default. Accessors call GetValue/SetValue
    /// on the element, so it must not be null.
    /// </summary>
    public static class ButtonIsCheckedExtension
    {
        /// <summary>
        /// Registered as "IsChecked", so in XAML it is used through SetIsChecked/GetIsChecked, not
        /// the field name.
        /// </summary>
        public static readonly DependencyProperty IsCheckedToggleProperty = 
            DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(ButtonIsCheckedExtension),  new PropertyMetadata(false));

        /// <summary>
        /// Written from KeyboardLayoutView_KB.EnableMouseSelection. SetKeyButtonPreview marks a key
        /// as previewed only while this is true.
        /// </summary>
        public static readonly DependencyProperty EnableToggleProperty =
        DependencyProperty.RegisterAttached("EnableToggle", typeof(bool), typeof(ButtonIsCheckedExtension), new PropertyMetadata(false));

        /// <summary>
        /// Pending state from a drag box. SelectedFinished turns it into IsSelected and resets it
        /// to false.
        /// </summary>
        public static readonly DependencyProperty IsPreviewCheckedProperty =
            DependencyProperty.RegisterAttached("IsPreviewChecked", typeof(bool), typeof(ButtonIsCheckedExtension), new PropertyMetadata(false));
        /// <summary>
        /// Like the next three flags, this is a bool that defaults to false. Its registered name is
        /// the field name without the Property suffix, unlike IsCheckedToggleProperty.
        /// </summary>
        public static readonly DependencyProperty EnableCtrlToggleProperty =
            DependencyProperty.RegisterAttached("EnableCtrlToggle", typeof(bool), typeof(ButtonIsCheckedExtension), new PropertyMetadata(false));

        public static readonly DependencyProperty EnableVolumeToggleProperty =
            DependencyProperty.RegisterAttached("EnableVolumeToggle", typeof(bool), typeof(ButtonIsCheckedExtension), new PropertyMetadata(false));

        public static readonly DependencyProperty EnableHiddenToggleProperty =
            DependencyProperty.RegisterAttached("EnableHiddenToggle", typeof(bool), typeof(ButtonIsCheckedExtension), new PropertyMetadata(false));

        public static readonly DependencyProperty EnableDisableToggleProperty =
            DependencyProperty.RegisterAttached("EnableDisableToggle", typeof(bool), typeof(ButtonIsCheckedExtension), new PropertyMetadata(false));

        /// <summary>
        /// Being an extension method, this can be called as key.SetIsChecked(true) or in static
        /// form. The value overrides the false default for that element only.
        /// </summary>
        public static void SetIsChecked(this UIElement element, bool value)
        {
            element.SetValue(IsCheckedToggleProperty, value);
        }

        public static bool GetIsChecked(this UIElement element)
        {
            // The direct cast holds because the property type is bool with default false, so
            // GetValue returns a boxed bool even when nothing was set.
            return (bool)(element.GetValue(IsCheckedToggleProperty));
        }
        /// <summary>
        /// EnableButtonToggle overwrites this on every key in ContentCanvas, so a value set here
        /// directly lasts only until EnableMouseSelection changes or the view activates again.
        /// </summary>
        public static void SetEnableToggle(this UIElement element, bool value)
        {
            element.SetValue(EnableToggleProperty, value);
        }

        public static bool GetEnableToggle(this UIElement element)
        {
            return (bool)(element.GetValue(EnableToggleProperty));
        }
        /// <summary>
        /// During a drag SetKeyButtonPreview writes true or false here, and SelectedFinished,
        /// ClearAllSelected and the ClearAllCommand handler write false.
        /// </summary>
        public static void SetIsPreviewChecked(this UIElement element, bool value)
        {
            element.SetValue(IsPreviewCheckedProperty, value);
        }

        /// <summary>
        /// In SelectedFinished, a true result here or IsSelected puts the key's DeviceAction into
        /// the new Selected set.
        /// </summary>
        public static bool GetIsPreviewChecked(this UIElement element)
        {
            return (bool)(element.GetValue(IsPreviewCheckedProperty));
        }

        public static void SetEnableCtrlToggle(this UIElement element, bool value)
        {
            element.SetValue(EnableCtrlToggleProperty, value);
        }
        public static bool GetEnableCtrlToggle(this UIElement element)
        {
            return (bool)(element.GetValue(EnableCtrlToggleProperty));
        }
        public static void SetEnableVolumeToggle(this UIElement element, bool value)
        {
            element.SetValue(EnableVolumeToggleProperty, value);
        }
        public static bool GetEnableVolumeToggle(this UIElement element)
        {
            return (bool)(element.GetValue(EnableVolumeToggleProperty));
        }
        public static void SetEnableHiddenToggle(this UIElement element, bool value)
        {
            element.SetValue(EnableHiddenToggleProperty, value);
        }
        public static bool GetEnableHiddenToggle(this UIElement element)
        {
            return (bool)(element.GetValue(EnableHiddenToggleProperty));
        }

        public static void SetEnableDisableToggle(this UIElement element, bool value)
        {
            element.SetValue(EnableDisableToggleProperty, value);
        }
        public static bool GetEnableDisableToggle(this UIElement element)
        {
            // Uses the same unboxing as the other getters and returns false for a key that was
            // never given this flag.
            return (bool)(element.GetValue(EnableDisableToggleProperty));
        }
    }
}
