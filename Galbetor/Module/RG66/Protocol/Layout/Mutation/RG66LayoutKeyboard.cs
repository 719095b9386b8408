namespace Galbetor.Module.RG66.Protocol.Layout.Mutation
{
    /// <summary>
    /// The receiver's profile names the buttons, button codes and macro ids of MG646A's
    /// five-byte key records (its MacroIdMap is its own).
    /// </summary>
    public class RG66LayoutKeyboard : MG646A.Protocol.Layout.Mutation.MG646ALayoutKeyboard
    {
    }

    public class MouseActionTable : MG646A.Protocol.Layout.Mutation.MouseActionTable
    {
    }
}
