/*
 * Window saying the program is up to date. It shows a localized label followed by the executing
 * assembly's product version, and OK closes it with DialogResult set to true.
 */
using System.Windows;

namespace Galbetor.UI.Update
{
    /// <summary>
    /// UpToDataView.xaml 的交互逻辑
    /// </summary>
    public partial class UpToDataView : Window
    {
        public UpToDataView()
        {
            InitializeComponent();
            var version = VersionUtility.VersionString();
            TextVersion.Text = string.Format("{0} {1}", Legion.Haller.Internationalization.FindString("Legion.Version"), version);
        }

        void ButtonOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
