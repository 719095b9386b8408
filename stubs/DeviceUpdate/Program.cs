// Stand-in for the firmware tools the device pages start from DeviceUpdate\ beside the program:
// DeviceVersion.exe (the version check), JalnoVia_Fw.exe (the updater) and the *Pair.exe pairing
// tools. They command the hardware, so this one program, copied under each of their names, does
// nothing and exits with 0, which DeviceVersion.exe's callers read as "the latest version".
namespace DeviceUpdate
{
    public static class Program
    {
        public static int Main() => 0;
    }
}
