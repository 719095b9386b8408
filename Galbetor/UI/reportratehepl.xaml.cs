/*
 * A confirmation dialog with one OK button that closes it with a true result. Dispose records
 * false when the dialog ended without any result.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Galbetor.UI;
using Galbetor.UI.Menu;


namespace Galbetor.UI
{
    /// <summary>
    /// reportratehepl.xaml 的交互逻辑
    /// </summary>
    public partial class ReportRateHepl : Window, IDisposable
    {

        public ReportRateHepl(CompositeDisposable disposables)
        {
            InitializeComponent();
        }

        private void SureButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close_Dispose();
        }

        public void Close_Dispose()
        {
        }

        public void Dispose()
        {
            
            // DialogResult is still null when the window closed without OK, so disposal stores
            // false instead of leaving the result unset.
            if (DialogResult == null)
            {
                DialogResult = false; // 或设置默认值
            }
        }
    }
}
