/*
 * Disposable helper that closes the given button's context menu when disposed, and does nothing
 * for a null button or for a button without a ContextMenu.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using ReactiveUI;

namespace Galbetor.UI.KeyLayout
{
    internal class CloseMenu : IDisposable
    {
        protected Button button;

        public CloseMenu(Button b)
        {
            button = b;
        }

        public void Dispose()
        {
            if (button == null)
            {
                return;
            }

            if (button.ContextMenu is ContextMenu c)
            {
                c.IsOpen = false;
            }
        }
    }
}
