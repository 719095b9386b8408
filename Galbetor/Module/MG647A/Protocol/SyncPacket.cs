using Galbetor.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using NLog;
using Galbetor.Module.MG647A.Protocol;
using Legion.Haller;
using Galbetor.Module.MG647A.Protocol.Layout.Mutation;
using Galbetor.Module.Common.KeyboardMouse;

namespace Galbetor.Module.MG647A.Protocol {
	/// <summary>
	/// Stores  Profile and macro
	/// </summary>
	public class SyncPacket {
		public int Stealth { get; protected set; }
		/// <summary>
		///		The profile index which currently used
		/// </summary>
		public byte CurrentProfileIndex;
		/// <summary>
		///		Profiles data of device
		/// </summary>
		public List<ProfileRaw> Profiles;

		/// <summary>
		///		Sync function provider
		/// </summary>
		private readonly PrimitiveDevice Device;
		/// <summary>
		///		Profile raw data
		/// </summary>
		private readonly byte[] ProfilesData;
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		///		Parse profile data to nice structure
		/// </summary>
		/// <param name="profile_data">Profile raw data</param>
		/// <param name="macros">Macro raw data</param>
		public SyncPacket(PrimitiveDevice device, byte[] profile_data, List<byte[]> macros) {
			ProfilesData = profile_data;
			BinaryReader reader = new BinaryReader(new MemoryStream(profile_data));
			Device = device;
			Parse(reader, macros);
		}
		/// <summary>
		///		Parse profile
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="macros"></param>
		private void Parse(BinaryReader reader, List<byte[]> macros)
		{
			// Layout: one unused byte, the current profile index, a stealth byte, then two
			// 142-byte profiles.
			var unknown = reader.ReadByte();
			CurrentProfileIndex = reader.ReadByte();
			Stealth = reader.ReadByte();

			// Stealth is always 1 after parsing, whatever the device byte was.
			Stealth = 1;
			Profiles = new List<ProfileRaw>();

			List<List<byte[]>> macrosets = new List<List<byte[]>>();
			// Macro records are split per profile by their first byte (macro id); a record whose
			// id is in neither set is dropped.
			for (int profile_index = 0; profile_index < 2; profile_index++) {
				var macroIdSet = MacroIdMap.GetProfileMacroIdSet(profile_index);
				macrosets.Add(macros.FindAll(x => macroIdSet.Contains(x[0])));
			}

			for (int profile_index = 0; profile_index < 2; profile_index++) {
				// 0x8E per profile
				var profile_raw = reader.ReadBytes(142);
				Logger.Trace("Profile {0}:\n{1}", profile_index, String.Join(",", profile_raw));
				ProfileRaw x = new ProfileRaw() {
					ProfileName = $"{Internationalization.FindString("Legion.Profile")} {(profile_index+1)}", 
					ProfileRawPacket = profile_raw, ProfileMacroData = macrosets[profile_index]};
				Profiles.Add(x);
			}
		}

		/// <summary>
		/// Only the field changes; nothing is sent to the device.
		/// </summary>
		public void SetProfileIndex(byte id) {
			this.CurrentProfileIndex = id;
		}
	}
}
