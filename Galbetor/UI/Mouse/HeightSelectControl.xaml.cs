using System.Windows;
using System.Windows.Controls;

namespace Galbetor.UI.Mouse
{
    /// <summary>
    /// A mouse's lift-off (cutoff) height level on a slider, 1 to 7 by default; a page may lower the slider's maximum.
    /// </summary>
    public partial class HeightSelectControl : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(HeightSelectControl),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public HeightSelectControl()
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
