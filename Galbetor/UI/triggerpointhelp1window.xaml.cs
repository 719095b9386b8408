/*
 * A help dialog that shows a background picture chosen by the current UI culture and the device
 * model name. Its OK button closes it with a true result, and Dispose records false when no result
 * was set.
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
    /// triggerpointhelp1window.xaml 的交互逻辑
    /// </summary>
    public partial class TriggerPointHelp1Window : Window, IDisposable
    {
        public TriggerPointHelp1Window(CompositeDisposable disposables, string strModelName)
        {
            InitializeComponent();
            string strtype1 = "";
            // Contains is case-sensitive, so only a model name containing "KG839U" exactly as
            // written gets the "_23" image variant; a null name throws here.
            if (strModelName.Contains("KG839U"))    //只有本JP PRODUCT 圖片是23移動，導致需要特殊處理；
            {
                strtype1 = "_23";
            }
            string stxt = "Help_EN_1";

            switch (Legion.Haller.Internationalization.CurrentCultureName)
            {
                case "ja":
                    stxt = "Help_JP_1";
                    break;
                case "ko":
                    stxt = "Help_KO_1";
                    break;
                case "zh-Hans":
                    stxt = "Help_ZHCN_1";
                    break;
                case "zh-Hant":
                    stxt = "Help_ZHTW_1";
                    break;
            }

            // For example, culture "ja" with a model containing "KG839U" loads Help_JP_1_23.png,
            // while any culture outside the four cases, such as "fr", keeps Help_EN_1.
            BackIamge.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Module/KG828UR/Media/" + stxt + strtype1 + ".png"));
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
