namespace Galbetor.Module.KG839US
{
    /// <summary>
    /// Layout modes the device reports; the views and the client test for 2.
    /// </summary>
    public enum KeyboardLayout
    {
        KB839US = 0,
        KB839US_JP = 2
    }
}
