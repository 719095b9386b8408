/*
 * Modal yes/no dialog whose OK and Cancel handlers set DialogResult to true or false. It adds
 * itself to the caller's CompositeDisposable, so disposing that group settles a still-unanswered
 * dialog.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI.Macro
{
    /// <summary>
    /// DeleteMacroView.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteMacroView : Window,IDisposable
    {
        public DeleteMacroView(CompositeDisposable disposable)
        {
            InitializeComponent();
            this.DisposeWith(disposable);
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
            // Only an unanswered dialog is forced to false, so disposal after OK keeps the true
            // result.
            if (!DialogResult.HasValue) 
                DialogResult = false;
        }
    }
}
