/*
 * Shows the about dialog: it fills the agreement box from a text file embedded in the assembly's
 * compiled resources, shows the version string behind a localized label, and closes with a true
 * result from its button or after opening a text file from the application's startup folder.
 */
using Galbetor.UI.Update;
using Legion.Haller;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Input;

namespace Galbetor.UI
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            this.InitializeComponent();

            string path = "i18n/agreement/en_us.txt";
            // Any failure here, including a missing resource, leaves the agreement box with
            // whatever text the markup gave it.
            try
            {
                var sr = GetResourceStream(path);
                string text = "";
                using (StreamReader r = new StreamReader(sr, Encoding.UTF8))
                {
                    text = r.ReadToEnd();
                }
                this.Agreement.Text = text;
            }
            catch (Exception) {}

            string version = VersionUtility.VersionString();
            this.TextVersion.Text = String.Format("{0} {1}", Internationalization.FindString("Legion.Version"), version);
        }

        /// <summary>
        /// Reads the assembly's "&lt;name&gt;.g.resources" table and returns the entry whose key
        /// equals resName exactly; First throws when no entry matches.
        /// </summary>
        static UnmanagedMemoryStream GetResourceStream(string resName)
        {
            var asm = Assembly.GetExecutingAssembly();
            var resName2 = asm.GetName().Name + ".g.resources";
            var rsReader = new ResourceReader(asm.GetManifestResourceStream(resName2));
            var qry = from DictionaryEntry i in rsReader
                      where i.Key as String == resName
                      select i;
            return (UnmanagedMemoryStream)qry.First().Value;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            // Points the link at osc.txt beside the executable; the dialog closes only if the
            // shell launch succeeds.
            link.NavigateUri = new Uri(System.Windows.Forms.Application.StartupPath + @"\osc.txt");
            try
            {
                Process.Start(new ProcessStartInfo(link.NavigateUri.AbsoluteUri));
                this.DialogResult = true;
            }
            catch (Exception) { }
        }
    }
}
