/*
 * A modal notice of a successful surface tuning; OK closes it with true, and disposing the given
 * CompositeDisposable closes it with false if it is still unanswered.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI.Mouse
{
    /// <summary>
    /// Tells that the surface tuning succeeded.
    /// </summary>
    public partial class SurfaceResultWindow : Window, IDisposable
    {
        public SurfaceResultWindow(CompositeDisposable disposables)
        {
            InitializeComponent();
            disposables?.Add(this);
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public void Dispose()
        {
            // An OK already given is kept; only an open dialog is set to false.
            if (!DialogResult.HasValue)
            {
                DialogResult = false;
            }
        }
    }
}
