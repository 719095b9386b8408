using System;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI.Mouse
{
    /// <summary>
    /// Shown while the mouse tunes itself to the surface. The device client closes it (sets
    /// DialogResult) when the mouse reports the end of the tuning.
    /// </summary>
    public partial class SurfaceTuningWindow : Window, IDisposable
    {
        public SurfaceTuningWindow(CompositeDisposable disposables, string modelName = null)
        {
            InitializeComponent();
            Title = modelName;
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
