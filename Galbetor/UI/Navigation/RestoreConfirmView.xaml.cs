/*
 * Confirmation window for a restore, closed with true on OK and false on Cancel through
 * DialogResult. It registers itself with the supplied CompositeDisposable, so disposing that group
 * answers a dialog that is still open.
 */
using System;
using System.Windows;
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Reactive.Disposables;

namespace Galbetor.UI.Navigation
{
    /// <summary>
    /// RestoreConfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RestoreConfirmWindow: Window,IDisposable
    {

        public RestoreConfirmWindow(CompositeDisposable disposables)
        {
            InitializeComponent();
            this.DisposeWith(disposables);
        }
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public void Dispose()
        {
            // An existing answer is left alone. Only a dialog with no result yet is closed as
            // cancelled.
            if (!DialogResult.HasValue)
                DialogResult = false;
        }

    }
}
