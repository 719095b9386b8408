/*
 * Maps a device button index to a macro id for each of two profiles. Profile 0 uses ids 1 to 8 and
 * profile 1 uses 9 to 16, with -1 where a button gets no macro id.
 */
using System.Collections.Generic;

namespace Galbetor.Module.MG638.Protocol.Layout.Mutation
{
    public static class MacroIdMap
    {
        private static readonly Dictionary<int, int> DeviceToKeyProfil0 = new Dictionary<int, int>
        {
            { 0, 1},
            { 1, 2},
            { 2, 3},
            { 3, -1},
            { 4, -1},
            { 5, 4},
            { 6, 5},
            { 7, 6},
            { 8, 7},
            { 9, 8},
            { 10, -1}
        };

        private static readonly Dictionary<int, int> DeviceToKeyProfil1 = new Dictionary<int, int>
        {
            { 0, 9},
            { 1, 10},
            { 2, 11},
            { 3, -1},
            { 4, -1},
            { 5, 12},
            { 6, 13},
            { 7, 14},
            { 8, 15},
            { 9, 16},
            { 10, -1}
        };

        private static readonly List<Dictionary<int, int>> ProfileMacroIdMap = new List<Dictionary<int, int>>
        {
            DeviceToKeyProfil0,
            DeviceToKeyProfil1
        };

        /// <summary>
        /// Built once from the dictionary values, so repeated values collapse, and -1 appears once
        /// in each set.
        /// </summary>
        private static readonly List<HashSet<int>> ProfileMacroIdSet = new List<HashSet<int>>
        {
            new HashSet<int>( DeviceToKeyProfil0.Values),
            new HashSet<int>( DeviceToKeyProfil1.Values)
        };

        /// <summary>
        /// An unknown profile_id or index throws. A -1 entry casts to byte 255. For example,
        /// profile 1 and index 5 give 12.
        /// </summary>
        public static byte GetMacroId(int profile_id, int index)
        {
            return (byte)ProfileMacroIdMap[profile_id][index];
        }

        /// <summary>
        /// Returns the stored set itself, so a caller that changes it alters later results for that
        /// profile.
        /// </summary>
        public static HashSet<int> GetProfileMacroIdSet(int profile_id)
        {
            return ProfileMacroIdSet[profile_id];
        }
    }
}
