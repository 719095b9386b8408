namespace Galbetor.Module.Interface
{
    /// <summary>A client of one device.</summary>
    public interface IDeviceClient : IDeviceWithProfileClient
    {
    }
}
