namespace Galbetor.UI.KeyAction
{
    /// <summary>
    /// The per-device marker each client registers in Splat under its device path while it lives.
    /// </summary>
    public class ActiveDeviceButtonAction
    {
    }
}
