using System.Windows;
using System.Windows.Controls;

namespace Galbetor.UI.Mouse
{
    /// <summary>
    /// One DPI level of a mouse page: its title, its DPI on a slider in steps of 50 (the DPI
    /// tables' step), and whether it is the active level. DPISelectControl2 to 5 are the same
    /// control for the other levels.
    /// </summary>
    public partial class DPISelectControl1 : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(DPISelectControl1),
            new FrameworkPropertyMetadata(50, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(DPISelectControl1),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public DPISelectControl1()
        {
            InitializeComponent();
        }

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
    }

    public class DPISelectControl2 : DPISelectControl1
    {
    }

    public class DPISelectControl3 : DPISelectControl1
    {
    }

    public class DPISelectControl4 : DPISelectControl1
    {
    }

    public class DPISelectControl5 : DPISelectControl1
    {
    }
}
