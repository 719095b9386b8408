namespace Galbetor.Module.KG837URJP.Protocol
{
    /// <summary>
    /// First byte of the 64-byte blocks the profile sends.
    /// </summary>
    public enum ProtocolCode : byte
    {
        GameMode = 0x15,
        KeyChange = 0x1E
    }

    /// <summary>
    /// Bus contracts the DeviceClient listens on.
    /// </summary>
    public static class MessageBusEvent
    {
        public const string WriteUsbBackLightPacket = "WriteUsbBackLightPacket";
        public const string WriteGameModePacket = "WriteGameModePacket";
        public const string WriteWriteActionPoint = "WriteWriteActionPoint";
    }
}
