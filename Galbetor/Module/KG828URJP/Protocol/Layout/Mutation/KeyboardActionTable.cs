namespace Galbetor.Module.KG828URJP.Protocol.Layout.Mutation
{
    /// <summary>
    /// The KG828URJP sends the codes of the whole KG828 and KG829 family.
    /// </summary>
    public class KeyboardActionTable : KG828UR.Protocol.Layout.Mutation.KeyboardActionTable
    {
    }
}
