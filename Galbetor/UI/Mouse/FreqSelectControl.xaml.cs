/*
 * A user control holding a lighting speed as an int that binds two-way by default, so a binding on
 * Value writes the control's changes back to its source.
 */
using System.Windows;
using System.Windows.Controls;

namespace Galbetor.UI.Mouse
{
    /// <summary>
    /// The speed of a mouse's lighting effect, 0 to 4.
    /// </summary>
    public partial class FreqSelectControl : UserControl
    {
        /// <summary>
        /// Starts at 2, the middle of the speeds 0 to 4, until a binding sets it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(FreqSelectControl),
            new FrameworkPropertyMetadata(2, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public FreqSelectControl()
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
