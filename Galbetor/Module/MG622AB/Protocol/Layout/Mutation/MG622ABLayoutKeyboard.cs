using System.Collections.Generic;

namespace Galbetor.Module.MG622AB.Protocol.Layout.Mutation
{
    /// <summary>
    /// The MG622AB has the MG622A's buttons, button codes and macro ids: these name MG622A's
    /// tables.
    /// </summary>
    public class MG622ABLayoutKeyboard : MG622A.Protocol.Layout.Mutation.MG622ALayoutKeyboard
    {
    }

    public class MouseActionTable : MG622A.Protocol.Layout.Mutation.MouseActionTable
    {
    }

    public static class MacroIdMap
    {
        public static byte GetMacroId(int profile_id, int index) => MG622A.Protocol.Layout.Mutation.MacroIdMap.GetMacroId(profile_id, index);

        public static HashSet<int> GetProfileMacroIdSet(int profile_id) => MG622A.Protocol.Layout.Mutation.MacroIdMap.GetProfileMacroIdSet(profile_id);
    }
}
