/*
 * Shows a keyboard layout dialog bound to the given view model. Before binding, it resets every
 * button's label to its default action name and chooses which of buttons 76 to 78 to hide. The
 * buttons and Dispose only set DialogResult.
 */
using Galbetor.UI.KeyLayout;
using System;
using System.Collections;
using System.Reactive.Disposables;
using System.Windows;

namespace Galbetor.UI
{
    /// <summary>
    /// BindKeyWindow_KeyBoard.xaml の相互作用ロジック
    /// </summary>
    public partial class BindKeyWindow_KeyBoard : Window, IDisposable
    {
        private KeyLayoutViewModel_KB myKeyChangeViewModel;
        protected Func<IEnumerable> ContextMenuGenerator;

        public BindKeyWindow_KeyBoard(System.Reactive.Disposables.CompositeDisposable disposables,
            KeyLayoutViewModel_KB mKeyChangeViewModel,bool isLongSpace)
        {
            InitializeComponent();
            this.DisposeWith(disposables);
            myKeyChangeViewModel = mKeyChangeViewModel;
            foreach (var item in myKeyChangeViewModel.KeyLayoutButtonViewModels_KB)
            {
                item.KeyName = item.DeviceAction.DefaultAction.Name;
            }
            // Exactly three slots are adjusted, so the list must hold at least 79 entries. Slots
            // 76 and 78 take isLongSpace and 77 takes the opposite, e.g. true hides 76 and 78 and
            // shows 77.
            for (int i = 76; i <= 78; i++)
            {
                bool hidden = isLongSpace;
                if (i == 77)
                {
                    hidden = !isLongSpace;
                }
                myKeyChangeViewModel.KeyLayoutButtonViewModels_KB[i].IsHiddenlSelected = hidden;
            }
            LayoutViewAction.ViewModel = myKeyChangeViewModel;
        }

        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // A result that is already set is kept; otherwise the dialog reports cancel.
            if (!DialogResult.HasValue)
            {
                DialogResult = false;
            }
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
