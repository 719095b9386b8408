using ReactiveUI;

namespace Galbetor.Module.Interface
{
    /// <summary>The view model of one profile of a device, shown by routing.</summary>
    public interface IProfileDetail : IRoutableViewModel
    {
    }
}
