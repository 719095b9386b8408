using System;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI.Mouse
{
    /// <summary>
    /// Shown while the receiver looks for a mouse to pair. The device client closes it when the
    /// receiver reports the result; cancel (false) ends the pairing.
    /// </summary>
    public partial class DongleNewDriverStep2 : Window, IDisposable
    {
        public DongleNewDriverStep2(CompositeDisposable disposables)
        {
            InitializeComponent();
            disposables?.Add(this);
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
