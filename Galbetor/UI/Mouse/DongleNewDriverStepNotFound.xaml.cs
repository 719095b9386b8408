using System;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI.Mouse
{
    /// <summary>
    /// Tells that the receiver found no mouse to pair: true is try again, false cancel.
    /// </summary>
    public partial class DongleNewDriverStepNotFound : Window, IDisposable
    {
        public DongleNewDriverStepNotFound(CompositeDisposable disposables)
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
            if (!DialogResult.HasValue)
            {
                DialogResult = false;
            }
        }
    }
}
