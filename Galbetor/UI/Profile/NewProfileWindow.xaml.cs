/*
 * Dialog that asks for a new profile name. The caller fills NameList with the existing names and
 * then reads DialogResult. The result is true only for a name that is not blank, has at most 32
 * characters after trimming, and is not already in NameList. Otherwise a message appears and the
 * window stays open.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI.Profile
{
    /// <summary>
    /// NewProfileWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewProfileWindow : Window, IDisposable
    {
        public ISet<string> NameList { get; internal set; }

        public NewProfileWindow(CompositeDisposable disposables)
        {
            InitializeComponent();
            NameList = new HashSet<string>();
            TextProfileName.Focus();
            this.DisposeWith(disposables);
        }

        void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            if (TextProfileName.Text.Trim().Length == 0)
            {
                TextblockMessage.Text = Legion.Haller.Internationalization.FindString("sytemex.Profile.EnterNameTip");
                TextblockMessage.Visibility = Visibility.Visible;
                return;
            }
            // For example, a name of 33 characters after trimming shows the message and keeps the
            // window open.
            if (TextProfileName.Text.Trim().Length > 32)
            {
                TextblockMessage.Text = "Name is too long.";
                TextblockMessage.Visibility = Visibility.Visible;
                return;
            }
            // The lookup uses the untrimmed text and is exact and case-sensitive with the default
            // HashSet.
            if (!NameList.Contains(TextProfileName.Text))
            {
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
            DialogResult = false;
        }

        public void Dispose()
            {
            // This runs when the caller's CompositeDisposable is disposed. It gives the dialog a
            // false result only if the user has not already chosen one.
            if (!DialogResult.HasValue){
                DialogResult = false;
            }
        }
    }
}
