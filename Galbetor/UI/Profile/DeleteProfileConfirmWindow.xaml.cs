/*
 * Yes/no confirmation before deleting a profile. OK sets DialogResult to true and Cancel sets it
 * to false. Disposing through the CompositeDisposable given to the constructor sets false when no
 * choice was made.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI.Profile
{
    /// <summary>
    /// DeleteProfileConfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteProfileConfirmWindow : Window, IDisposable
    {
        public DeleteProfileConfirmWindow(CompositeDisposable disposables)
        {
            InitializeComponent();
            this.DisposeWith(disposables);
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public void Dispose()
        {
            if(!DialogResult.HasValue)
            {
                DialogResult = false;
            }    
        }    
    }
}
