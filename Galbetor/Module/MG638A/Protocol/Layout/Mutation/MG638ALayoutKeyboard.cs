using System.Collections.Generic;

namespace Galbetor.Module.MG638A.Protocol.Layout.Mutation
{
    /// <summary>
    /// The MG638A has the MG638's buttons, button codes and macro ids: these name MG638's tables.
    /// </summary>
    public class MG638ALayoutKeyboard : MG638.Protocol.Layout.Mutation.MG638LayoutKeyboard
    {
    }

    public class MouseActionTable : MG638.Protocol.Layout.Mutation.MouseActionTable
    {
    }

    public static class MacroIdMap
    {
        public static byte GetMacroId(int profile_id, int index) => MG638.Protocol.Layout.Mutation.MacroIdMap.GetMacroId(profile_id, index);

        public static HashSet<int> GetProfileMacroIdSet(int profile_id) => MG638.Protocol.Layout.Mutation.MacroIdMap.GetProfileMacroIdSet(profile_id);
    }
}
