namespace Galbetor.Module.KG839F.Protocol
{
    /// <summary>
    /// KG839F's factory profile is KG838's: the same format, key tables and lighting.
    /// </summary>
    public static class DefaultProfile
    {
        public static byte[] Raw => KG838.Protocol.DefaultProfile.Raw;
    }
}
