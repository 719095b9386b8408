using System.IO.Compression;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LiteDB;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.UI;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using NLog;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.KG836URJP
{
    // UI definition
    public partial class DeviceClient : BaseDeviceClient
    {
    }
}
