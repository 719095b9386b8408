/*
 * Maps each key offset 0 to 10 of two profiles to a device macro slot number, and gives the set of
 * slot numbers each profile owns. Profile uses the slot number when it encodes a macro, and
 * SyncPacket uses the sets to split macro records between profiles by their first byte.
 */
using System.Collections.Generic;

namespace Galbetor.Module.RG66.Protocol.Layout.Mutation
{
	public static class MacroIdMap
	{
		/// <summary>
		/// Offsets 3, 4 and 10 map to -1 instead of a slot; the other offsets take slots 1 to 8 in
		/// offset order.
		/// </summary>
		private static readonly Dictionary<int, int> DeviceToKeyProfil0 = new()
		{
			{ 0x0,1 },
			{ 0x1,2 },
			{ 0x2,3 },
			{ 0x3,-1 },
			{ 0x4,-1},
			{ 0x5,4 },
			{ 0x6,5 },
			{ 0x7,6 },
			{ 0x8,7 },
			{ 0x09,8 },
			{ 0xa,-1 },

		};
		/// <summary>
		/// Same offsets as profile 0, with the slots shifted by 8, to 9 through 16.
		/// </summary>
		private static readonly Dictionary<int, int> DeviceToKeyProfil1 = new()
		{
			{ 0x0,9 },
			{ 0x1,10 },
			{ 0x2,11 },
			{ 0x3,-1 },
			{ 0x4,-1},
			{ 0x5,12 },
			{ 0x6,13 },
			{ 0x7,14 },
			{ 0x8,15 },
			{ 0x09,16 },
			{ 0xa,-1 },
		};
		/// <summary>
		/// Indexed by profile id, so only ids 0 and 1 are valid.
		/// </summary>
		private static readonly List<Dictionary<int, int>> ProfileMacroIdMap = new()
		{
			DeviceToKeyProfil0,
			DeviceToKeyProfil1
		};

		private static readonly List<HashSet<int>> ProfileMacroIdSet = new()
		{
			new HashSet<int>(DeviceToKeyProfil0.Values),
			new HashSet<int>(DeviceToKeyProfil1.Values)
		};

		public static byte GetMacroId(int profile_id, int index)
		{
			// The cast turns -1 into 0xFF, so profile 0 index 3 returns 255; an index outside 0 to
			// 10 throws KeyNotFoundException.
			return (byte)ProfileMacroIdMap[profile_id][index];
		}

		public static HashSet<int> GetProfileMacroIdSet(int profile_id)
		{
			// Returns the shared set instance, so a caller that changes it changes it for every
			// later call.
			return ProfileMacroIdSet[profile_id];
		}
	}
}
