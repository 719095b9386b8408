namespace Galbetor.Module.MG647AB.Protocol.Layout.Mutation
{
    /// <summary>
    /// The MG647AB has the MG646AB's six buttons.
    /// </summary>
    public class MG647ABLayoutKeyboard : MG646AB.Protocol.Layout.Mutation.MG646ABLayoutKeyboard
    {
    }
}
