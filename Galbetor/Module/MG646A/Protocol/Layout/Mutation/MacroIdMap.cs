/*
 * Translates a profile number and a device index into a macro id byte, and gives the set of ids
 * each profile uses. Profile 0 maps indexes 0–10 to ids 1–8 and profile 1 maps them to ids 9–16,
 * with -1 at indexes 3, 4 and 10 in both.
 */
namespace Galbetor.Module.MG646A.Protocol.Layout.Mutation
{
    using System.Collections.Generic;

    public static class MacroIdMap
    {
        private static readonly Dictionary<int, int> DeviceToKeyProfil0 = new Dictionary<int, int> // device -> keyprofile
        {
            { 0, 1 },
            { 1, 2 },
            { 2, 3 },
            { 3, -1 },
            { 4, -1 },
            { 5, 4 },
            { 6, 5 },
            { 7, 6 },
            { 8, 7 },
            { 9, 8 },
            { 10, -1 }
        };

        private static readonly Dictionary<int, int> DeviceToKeyProfil1 = new Dictionary<int, int>
        {
            { 0, 9 },
            { 1, 10 },
            { 2, 11 },
            { 3, -1 },
            { 4, -1 },
            { 5, 12 },
            { 6, 13 },
            { 7, 14 },
            { 8, 15 },
            { 9, 16 },
            { 10, -1 }
        };

        private static readonly List<Dictionary<int, int>> ProfileMacroIdMap = new List<Dictionary<int, int>>
        {
            DeviceToKeyProfil0,
            DeviceToKeyProfil1
        };

        /// <summary>
        /// Built from the map values, so each set also contains -1.
        /// </summary>
        private static readonly List<HashSet<int>> ProfileMacroIdSet = new List<HashSet<int>>
        {
            new HashSet<int>(DeviceToKeyProfil0.Values),
            new HashSet<int>(DeviceToKeyProfil1.Values)
        };

        /// <summary>
        /// For example, profile 1 with index 5 gives 12, while index 3 gives -1, which the cast
        /// turns into 0xFF. A profile other than 0 or 1, or an index outside 0–10, throws.
        /// </summary>
        public static byte GetMacroId(int profile_id, int index)
        {
            return (byte)ProfileMacroIdMap[profile_id][index];
        }

        public static HashSet<int> GetProfileMacroIdSet(int profile_id)
        {
            return ProfileMacroIdSet[profile_id];
        }
    }
}
