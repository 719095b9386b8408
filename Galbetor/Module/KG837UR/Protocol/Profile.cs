namespace Galbetor.Module.KG837UR.Protocol
{
    /// <summary>
    /// The module has no client of its own, so only the shared trigger and reset points stand here.
    /// </summary>
    public class Profile
    {
        public static byte pTriggerPoint { get; set; }
        public static byte pResetPoint { get; set; }
    }
}
