namespace Galbetor.Database.Macro.Interface
{
    /// <summary>
    /// One step of a macro. The steps are stored in LiteDB with their class, and two steps are equal
    /// when they are of one class and carry the same values.
    /// </summary>
    public interface IMacroAction
    {
    }
}
