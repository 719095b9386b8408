namespace JalnoVia
{
    /// <summary>
    /// The device this launch is aimed at, from the arguments App parses
    /// (device=, device_path=, extra=).
    /// </summary>
    public static class CheckVersion
    {
        public static string device_type;
        public static string device_path;
        public static string extra;
    }
}
