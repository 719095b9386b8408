/*
 * Dialog for renaming a profile. The caller fills NameList with names already in use, shows the
 * window, and reads DialogResult, which is true only when the entered name passes every check. The
 * CompositeDisposable given to the constructor ties the window to the caller's lifetime, because
 * disposing it runs Dispose and sets a false result if none was chosen.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI.Profile
{
    /// <summary>
    /// ChangeProfileNameWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChangeProfileNameWindow : Window, IDisposable
    {
        public ISet<string> NameList { get; internal set; }

        public ChangeProfileNameWindow(CompositeDisposable disposables)
        {
            InitializeComponent();
            // The set starts empty, so no name is rejected as a duplicate until the caller adds
            // the existing names.
            NameList = new HashSet<string>();
            this.DisposeWith(disposables);
            TextProfileName.Focus();
        }

        public void MoveCaretEnd()
        {
            // Places the caret after the last character with nothing selected. For example, with
            // the text "Gaming" the caret goes to index 6.
            TextProfileName.Select(TextProfileName.Text.Length, 0);
        }

        void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            // The length is measured after trimming, so a name made only of spaces counts as
            // empty.
            if (TextProfileName.Text.Trim().Length == 0)
            {
                TextblockMessage.Text = Legion.Haller.Internationalization.FindString("sytemex.Profile.EnterNameTip");
                TextblockMessage.Visibility = Visibility.Visible;
                return;
            }
            // The limit also applies to the trimmed text. For example, "  abc  " counts as 3
            // characters.
            if (TextProfileName.Text.Trim().Length > 32)
            {
                TextblockMessage.Text = "Name is too long.";
                TextblockMessage.Visibility = Visibility.Visible;
                return;
            }
            // The untrimmed text is looked up with the set's own comparer, which for the default
            // HashSet is exact and case-sensitive.
            if (!NameList.Contains(TextProfileName.Text))
            {
                // Setting DialogResult on a window opened with ShowDialog closes it and returns
                // this value to the caller.
                DialogResult = true;
                return;
            }
            else
            {
                TextblockMessage.Text = Legion.Haller.Internationalization.FindString("Legion.SameNameTip");
                TextblockMessage.Visibility = Visibility.Visible;
            }
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if(!DialogResult.HasValue){
                DialogResult = false;
            }
        }

        public void Dispose()
        {
            if (!DialogResult.HasValue){
                DialogResult = false;
            }
        }
    }
}
