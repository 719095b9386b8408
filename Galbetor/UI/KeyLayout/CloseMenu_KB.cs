/*
 * On Dispose, closes the context menu attached to the wrapped button, so a using block dismisses
 * it; a null button or an absent menu is ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galbetor.UI.KeyLayout
{
    internal class CloseMenu_KB:IDisposable
    {
        protected Button button;

        public CloseMenu_KB(Button b)
        {
            button = b;
        }

        public void Dispose()
        {
            if (button == null) return;
            if (button.ContextMenu is ContextMenu menu)
            {
                menu.IsOpen = false;
            }
        }
    }
}
