using System;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI.Mouse
{
    /// <summary>
    /// Asks to start pairing a mouse with the receiver: true is go on, false cancel.
    /// </summary>
    public partial class DongleNewDriverStep1 : Window, IDisposable
    {
        public DongleNewDriverStep1(CompositeDisposable disposables)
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
