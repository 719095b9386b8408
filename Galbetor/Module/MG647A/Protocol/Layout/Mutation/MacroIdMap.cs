/*
 * Maps a device key index from 0 to 10 to a macro id for each of two profiles, and exposes the set
 * of ids each profile uses. Profile 0 uses ids 1 to 8 and profile 1 uses ids 9 to 16. A value of
 * -1 marks a key that has no macro id.
 */
using System.Collections.Generic;

namespace Galbetor.Module.MG647A.Protocol.Layout.Mutation {
    public static class MacroIdMap {

        /// <summary>
        /// 因为踩坑!!!! 鼠标键Device先ID和macroID脱离了
        /// if 选择配置0,A键位的设备ID是0, macroid是1
        /// if 选择配置1, A键位的设备ID是0, macroid是9
        /// </summary>
        private static readonly Dictionary<int, int> DeviceToKeyProfil0 = new Dictionary<int, int>() {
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
            { 10, -1 },
        };
        /// <summary>
        /// Same eleven keys as profile 0, with every valid id raised by 8 and the -1 keys
        /// unchanged.
        /// </summary>
        private static readonly Dictionary<int, int> DeviceToKeyProfil1 = new Dictionary<int, int>() {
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
            { 10, -1 },
        };

  
        /// <summary>
        /// Must stay below both dictionaries, because static initializers run in text order; placed
        /// above them, it would store nulls.
        /// </summary>
        private static readonly List<Dictionary<int, int>> ProfileMacroIdMap = new List<Dictionary<int, int>>() {
            DeviceToKeyProfil0,
            DeviceToKeyProfil1,
        };
        /// <summary>
        /// Built from the dictionary values, so each set also contains -1.
        /// </summary>
        private static readonly List<HashSet<int>> ProfileMacroIdSet = new List<HashSet<int>>() {
            new HashSet<int>( DeviceToKeyProfil0.Values ), 
            new HashSet<int>( DeviceToKeyProfil1.Values ), 
        };

        // 返回macroid, -1错误
        public static byte GetMacroId(int profile_id, int index) {
            // Example: profile 1 with index 5 gives 12. Index 3 gives -1, which the cast turns
            // into 255 in an unchecked context. A profile other than 0 or 1 throws
            // ArgumentOutOfRangeException, and an index outside 0 to 10 throws
            // KeyNotFoundException.
            return (byte)ProfileMacroIdMap[profile_id][index];
        }
        public static HashSet<int> GetProfileMacroIdSet(int profile_id) {
            // Returns the shared set itself, so any change a caller makes persists for every later
            // call.
            return ProfileMacroIdSet[profile_id];
        }
    }
}
