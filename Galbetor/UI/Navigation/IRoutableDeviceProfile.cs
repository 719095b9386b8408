using System.Windows;
using Galbetor.Module.Interface;

namespace Galbetor.UI.Navigation
{
    /// <summary>
    /// A profile of a device as the profile list shows it; Detail is its routed view model.
    /// </summary>
    public interface IRoutableDeviceProfile
    {
        IProfileDetail Detail { get; }

        string ProfileName { get; set; }

        /// <summary>0 for none, else the hardware slot 1 to 3 the profile holds.</summary>
        int ProfileType { get; set; }

        Visibility ProfileIcon1_Visib { get; set; }

        Visibility ProfileIcon2_Visib { get; set; }

        Visibility ProfileIcon3_Visib { get; set; }
    }
}
