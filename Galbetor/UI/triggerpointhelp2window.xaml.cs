/*
 * A second help dialog that shows a background picture chosen by the current UI culture. OK closes
 * it with a true result, and Dispose sets false if no result was recorded.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Galbetor.UI
{
    /// <summary>
    /// triggerpointhelp2window.xaml 的交互逻辑
    /// </summary>
    public partial class TriggerPointHelp2Window : Window, IDisposable
    {
        public TriggerPointHelp2Window(CompositeDisposable disposables)
        {
            InitializeComponent();
            string stxt = "Help_EN_2";

            // Culture names must match exactly: "ko" selects Help_KO_2.png, and any unlisted name,
            // such as "de", falls back to Help_EN_2.png.
            switch (Legion.Haller.Internationalization.CurrentCultureName)
            {
                case "ja":
                    stxt = "Help_JP_2";
                    break;
                case "ko":
                    stxt = "Help_KO_2";
                    break;
                case "zh-Hans":
                    stxt = "Help_ZHCN_2";
                    break;
                case "zh-Hant":
                    stxt = "Help_ZHTW_2";
                    break;
            }

            BackIamge.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Module/KG828UR/Media/" + stxt + ".png"));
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
            if (DialogResult == null)
            {
                DialogResult = false; // 或设置默认值
            }
        }
    }
}
