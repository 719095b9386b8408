using System.Windows;
using System.Windows.Controls;

namespace Galbetor.UI.Mouse
{
    /// <summary>
    /// A mouse's movement angle in degrees, on a slider and in a text box.
    /// </summary>
    public partial class XYAxisSelectControl : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(XYAxisSelectControl),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public XYAxisSelectControl()
        {
            InitializeComponent();
        }

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }
}
