/*
 * A modal notice that a mouse was paired, showing the picture of its model; OK closes it with
 * true, and disposing the given CompositeDisposable closes it with false if it is still
 * unanswered.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Galbetor.UI.Mouse
{
    /// <summary>
    /// Tells that a mouse was paired, with the picture of its model.
    /// </summary>
    public partial class DongleNewDriverStep3 : Window, IDisposable
    {
        public DongleNewDriverStep3(CompositeDisposable disposables, string image)
        {
            InitializeComponent();
            // The image name is taken relative to the Media folder: "x.png" becomes the relative
            // URI Media/x.png.
            MouseImage.Source = new BitmapImage(new Uri("Media/" + image, UriKind.Relative));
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
