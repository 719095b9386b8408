namespace Galbetor.Module.KG829U.Protocol.Layout.Mutation
{
    /// <summary>
    /// The KG829U sends the codes of the whole KG828 and KG829 family.
    /// </summary>
    public class KeyboardActionTable : KG828UR.Protocol.Layout.Mutation.KeyboardActionTable
    {
    }
}
