using System;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI.Mouse
{
    /// <summary>
    /// Tells that the surface tuning failed: true is try again, false cancel.
    /// </summary>
    public partial class SurfaceFailedWindow : Window, IDisposable
    {
        public SurfaceFailedWindow(CompositeDisposable disposables)
        {
            InitializeComponent();
            disposables?.Add(this);
        }

        void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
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
