using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Media;

namespace Galbetor.UI
{
    /// <summary>
    /// Picks a colour; SelectedColor holds it before and after ShowDialog.
    /// </summary>
    public partial class ColorPickDialogView : Window, IDisposable
    {
        public ColorPickDialogView(CompositeDisposable disposables)
        {
            InitializeComponent();
            this.DisposeWith(disposables);
        }

        public Color SelectedColor
        {
            // The casts truncate, so a slider at 127.9 gives 127.
            get => Color.FromRgb((byte)SliderR.Value, (byte)SliderG.Value, (byte)SliderB.Value);
            set
            {
                // Each assignment raises ValueChanged, so the preview is redrawn three times.
                SliderR.Value = value.R;
                SliderG.Value = value.G;
                SliderB.Value = value.B;
            }
        }

        void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent is still building the window, before
            // Preview exists.
            if (Preview != null)
            {
                Preview.Background = new SolidColorBrush(SelectedColor);
            }
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public void Dispose()
        {
            if (!DialogResult.HasValue)
            {
                DialogResult = false;
            }
        }
    }
}
