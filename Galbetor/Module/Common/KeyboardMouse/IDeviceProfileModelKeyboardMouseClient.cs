using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows.Controls;
using Galbetor.Service;
using Galbetor.UI.KeyAction;

namespace Galbetor.Module.Common.KeyboardMouse
{
    /// <summary>
    /// What the key layouts need of a keyboard or mouse client: the key menus and their changes.
    /// </summary>
    public interface IDeviceProfileModelKeyboardMouseClient
    {
        PrimitiveDevice Device { get; }

        CompositeDisposable Disposables { get; }

        IObservable<Unit> KeyActionContextMenuChangeObservable { get; }

        ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction);
    }
}
