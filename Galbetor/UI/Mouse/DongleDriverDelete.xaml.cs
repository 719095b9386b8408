using System;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI.Mouse
{
    /// <summary>
    /// Asks to remove a paired mouse from the receiver: true is remove, false cancel.
    /// </summary>
    public partial class DongleDriverDelete : Window, IDisposable
    {
        public DongleDriverDelete(CompositeDisposable disposables)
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
