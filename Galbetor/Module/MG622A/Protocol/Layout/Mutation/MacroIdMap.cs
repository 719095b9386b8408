/*
 * Turns a profile number and a device button index into a macro id, using one fixed table per
 * profile. ProfileMacroIdMap picks the table by profile and GetMacroId indexes into it. For
 * example, profile 1 and index 5 give 12. ProfileMacroIdSet holds each table's distinct values for
 * membership tests. Indexes 3, 4 and 10 map to -1 in both profiles.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Galbetor.Module.MG622A.Protocol.Layout.Mutation {
    public static class MacroIdMap {
        private static readonly Dictionary<int, int> DeviceToKeyProfil0 = new Dictionary<int, int> {
            {0, 1},
            {1, 2},
            {2, 3},
            {3, -1},
            {4, -1},
            {5, 4},
            {6, 5},
            {7, 6},
            {8, 7},
            {9, 8},
            {10, -1}
        };

        private static readonly Dictionary<int, int> DeviceToKeyProfil1 = new Dictionary<int, int> {
            {0, 9},
            {1, 10},
            {2, 11},
            {3, -1},
            {4, -1},
            {5, 12},
            {6, 13},
            {7, 14},
            {8, 15},
            {9, 16},
            {10, -1}
        };

        //macro-id = ProfileMacroIdMap[profile_id][device id]
        private static readonly List<Dictionary<int, int>> ProfileMacroIdMap = new List<Dictionary<int, int>> {
            DeviceToKeyProfil0,
            DeviceToKeyProfil1
        };

        /// <summary>
        /// The values include -1, so each set contains -1 along with that profile's real ids.
        /// </summary>
        private static readonly List<HashSet<int>> ProfileMacroIdSet = new List<HashSet<int>> {
            new HashSet<int>(DeviceToKeyProfil0.Values),
            new HashSet<int>(DeviceToKeyProfil1.Values)
        };

        public static byte GetMacroId(int profile_id, int index) {
            // These asserts run only in debug builds; in release, a bad profile throws
            // ArgumentOutOfRangeException from the list and a bad index throws
            // KeyNotFoundException from the dictionary.
            Debug.Assert(profile_id >= 0 && profile_id <= 1);
            Debug.Assert(index >= 0 && index <= 10);

            // In the default unchecked context, -1 casts to 255, so unmapped indexes come back as
            // 0xFF.
            return (byte) ProfileMacroIdMap[profile_id][index];
        }

        /// <summary>
        /// Returns the shared set itself, so a caller that changes it changes it for every later
        /// caller.
        /// </summary>
        public static HashSet<int> GetProfileMacroIdSet(int profile_id) {
            return ProfileMacroIdSet[profile_id];
        }
    }
}
