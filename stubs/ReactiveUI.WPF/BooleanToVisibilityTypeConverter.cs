// Stand-in for ReactiveUI's WPF package: its converter from a bool to a Visibility, which the
// pages' one-way bindings of a flag to a control's Visibility rely on.
using System;
using System.Windows;

namespace ReactiveUI
{
    public class BooleanToVisibilityTypeConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            return fromType == typeof(bool) && toType == typeof(Visibility) ? 10 : 0;
        }

        /// <summary>True is Visible, false Collapsed.</summary>
        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            result = (bool)from ? Visibility.Visible : Visibility.Collapsed;
            return true;
        }
    }
}
