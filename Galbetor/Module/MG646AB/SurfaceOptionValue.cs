namespace Galbetor.Module.MG646AB
{
    /// <summary>
    /// The lift-off surface option as the profile stores it: off, automatic (the height is set by
    /// hand), manual (the surface tuning may also run).
    /// </summary>
    public enum SurfaceOptionValue
    {
        Disable = 0,
        StartEnable = 1,
        HeightEnable = 2,
    }
}
