/*
 * Checks for a newer release and shows the result in one of two dialogs. Constructing UpdateView
 * starts a background thread that downloads a text file, reads its first chunk, pulls a four-part
 * version out of it with a regex and compares it with the running assembly's version. The outcome
 * is scheduled onto the UI thread: NewVersionView (which shows both versions and opens the
 * download page on OK), UpToDataView, or a failure message when neither was scheduled. Cancel
 * stops the thread and closes UpdateView with false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using static Galbetor.UI.VersionUtility;
using static Legion.Haller.Internationalization;

using System.Reactive.Concurrency;
using ReactiveUI;
using Splat;

namespace Galbetor.UI.Update
{
    /// <summary>
    /// 新版本提示
    /// </summary>
    public partial class NewVersionView : Window
    {
        public NewVersionView(Version website_version)
        {
            InitializeComponent();
            // The running version comes from VersionString, while the site version is formatted by
            // ConvertVerionToString, so the two halves of the line may be formatted differently.
            var versionString = VersionString();

            // This shows the site version and the running version side by side in one line.
            this.TextVersion.Text = String.Format("{0} {1}; {2} {3}",
                    FindString("Legion.Update.NewVersion"), ConvertVerionToString(website_version),
                    FindString("Legion.Update.CurrentVersion"), versionString);
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Application app = Application.Current;
            var info = new ProcessStartInfo
            {
                FileName = @"https://www.vendor.example/support/download/peripheral/v-custom/eg_tool",
                Verb = "open",
            };
            // The shell "open" verb hands the address to the default browser. DialogResult then
            // closes this window.
            Process.Start(info);
            this.DialogResult = true;
        }

        /// <summary>
        /// Setting DialogResult to false closes the window and makes ShowDialog return false.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }

    /// <summary>
    /// 检查更新
    /// </summary>
    public partial class UpdateView : Window
    {
        /// <summary>
        /// The worker is kept in a field so that Cancel can stop it.
        /// </summary>
        protected Thread CheckUpdataThread;

        /// <summary>
        /// The check starts as soon as the window is constructed, before it is shown, and runs
        /// while the window is open.
        /// </summary>
        public UpdateView()
        {
            this.InitializeComponent();
            // ok records whether a result dialog was scheduled. The failure message is shown only
            // while it is false.
            Boolean ok = false;
            // 检查
            this.CheckUpdataThread = new Thread(() =>
            {
                // eg_tool current version
                Version current_version = Assembly.GetExecutingAssembly().GetName().Version;

                //create an HTTP request to the relevant URI
                WebRequest request = WebRequest.Create("https://dl.vendor.example/support/download/peripheral/v-custom/eg_tool/update.txt");

                // Any exception from the request, the read or the parsing lands in the catch
                // below, which leaves ok false so the failure message appears.
                try
                {
                    //get the response from the request
                    using (WebResponse res = request.GetResponse())
                    {
                        //use the website's response stream
                        Stream s = res.GetResponseStream();

                        // A single buffer of 1024 bytes is filled once, so content past the first
                        // read is never seen.
                        byte[] buff = new byte[1024];

                        // Only the first read is searched, at most 1024 bytes, so the version line
                        // must arrive within it.
                        AsyncCallback onRead = (ar) =>
                        {
                            if (ar.IsCompleted)
                            {                            
                                // EndRead returns the byte count. An empty response gives 0, an
                                // empty string and no match, so ok stays false.
                                int count = s.EndRead(ar);

                                string str = Encoding.UTF8.GetString(buff, 0, count);

                                Regex regex = new Regex("SYTEMEX Software Version (\\d+).(\\d+).(\\d+).(\\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

                                foreach (Match match in regex.Matches(str))
                                {
                                    GroupCollection group = match.Groups;
                                    String s1 = group[1].Value;
                                    String s2 = group[2].Value;
                                    String s3 = group[3].Value;
                                    String s4 = group[4].Value;

                                    // A digit run too large for an int throws OverflowException.
                                    // This is caught in the outer catch and leads to the failure
                                    // message.
                                    int i1 = Int32.Parse(s1);
                                    int i2 = Int32.Parse(s2);
                                    int i3 = Int32.Parse(s3);
                                    int i4 = Int32.Parse(s4);

                                    Version InternetVersion = new Version(i1, i2, i3, i4);

                                    var flag = current_version.CompareTo(InternetVersion);

                                    // -1 means the running build is older. 0 or 1 means equal or
                                    // newer. Each branch breaks, so only the first match counts.
                                    if (flag == -1)
                                    {
                                        // 官网版本比较现有版本高
                                        Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
                                        {
                                            // WPF windows must be created on the UI thread, hence
                                            // the scheduling onto RxApp.MainThreadScheduler.
                                            NewVersionView newVersionView = new NewVersionView(InternetVersion);
                                            // The owner is the main window, so the dialog still
                                            // has a parent if UpdateView has already closed.
                                            newVersionView.Owner = Application.Current.MainWindow;
                                            newVersionView.ShowDialog();
                                            // UpdateView closes only after the user dismisses the
                                            // result dialog, unless Cancel closed it already.
                                            if (this.IsVisible)
                                                this.DialogResult = true;
                                        });
                                        ok = true;
                                        break;
                                    }
                                    else if (flag >= 0 && flag <= 1)
                                    {
                                        // 官网版本和现有版本一样
                                        Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
                                        {
                                            UpToDataView upToDataView = new UpToDataView();
                                            upToDataView.Owner = Application.Current.MainWindow;
                                            upToDataView.ShowDialog();
                                            if (this.IsVisible)
                                                this.DialogResult = true;
                                        });
                                        ok = true;
                                        break;
                                    }
                                    else
                                    {
                                        // A comparison result outside -1 to 1 breaks without
                                        // setting ok, which also ends in the failure message.
                                        break;
                                    }
                                }
                            }
                        };
                        // No callback is passed to BeginRead. The wait blocks this worker until
                        // the read is done, and then onRead is called directly, so it runs inside
                        // the try and before the response is disposed.
                        IAsyncResult pending = s.BeginRead(buff, 0, 1024, null, res);
                        pending.AsyncWaitHandle.WaitOne();
                        onRead(pending);
                    }
                }
                catch (Exception)
                {
                    ok = false;
                }
                // ok is read only after onRead has returned, because onRead runs synchronously on
                // this thread.
                if (!ok)
                {
                    Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
                    {
                        // The result is set only while the window is still shown. If Cancel has
                        // already closed it, this step is skipped.
                        if (this.IsVisible)
                            this.DialogResult = false;

                        // The message window is owned by the main window, since UpdateView may
                        // already be closed or closing.
                        var messageWindow = new LegionMessageWindow(null) { Owner = Application.Current.MainWindow };
                        messageWindow.TitleText.Text = FindString("Legion.Updata.UnableToCheckForUpdates");
                        messageWindow.MessageText.Text = FindString("Legion.Updata.UnableToCheckForUpdatesTip");
                        messageWindow.ShowDialog();
                    });
                }
            });
            this.CheckUpdataThread.Start();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Stopping the thread does not cancel work already scheduled on the UI thread, which
            // is why those callbacks test IsVisible before setting a result.
            this.CheckUpdataThread.Abort();
            this.DialogResult = false;
        }
    }
}
