/*
 * A modal message box that closes with true when OK is pressed; it adds itself to the given
 * CompositeDisposable, so disposing that group closes it as cancelled.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI
{
    /// <summary>
    /// A message with a title and an OK button.
    /// </summary>
    public partial class LegionMessageWindow : Window, IDisposable
    {
        public LegionMessageWindow(CompositeDisposable disposables)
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
            // Only an unanswered dialog is set to false, so an OK already given is kept.
            if (!DialogResult.HasValue)
            {
                DialogResult = false;
            }
        }
    }
}
