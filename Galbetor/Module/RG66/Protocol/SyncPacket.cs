/*
 * Splits a device sync read into the current profile index, a stealth value and two raw profiles,
 * and the constructor parses the data at once. After one skipped byte come two header bytes, then
 * two 142-byte profile blocks. Each block is paired with the macros whose first byte falls in that
 * profile's MacroIdMap slot set.
 */
using Legion.Haller;

using NLog;

using System.Collections.Generic;
using System.IO;
using Galbetor.Module.RG66.Protocol.Layout.Mutation;
using Galbetor.Service;

namespace Galbetor.Module.RG66.Protocol
{
	public class SyncPacket
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public byte CurrentProfileIndex;

		public int Stealth { get; protected set; }
		public List<ProfileRaw> Profiles;

		private readonly PrimitiveDevice Device;
		private readonly byte[] ProfilesData;

		public SyncPacket(PrimitiveDevice device, byte[] profile_data, List<byte[]> macros)
		{
			
			this.ProfilesData = profile_data;
			var stream = new MemoryStream(profile_data);
			BinaryReader reader = new BinaryReader(stream);
			this.Device = device;
			this.Parse(reader, macros);
		}

		private void Parse(BinaryReader reader, List<byte[]> macros)
		{
			reader.ReadByte(); // Discard first byte

			this.CurrentProfileIndex = reader.ReadByte(); // Which profile is the current at now
			this.Stealth = reader.ReadByte();//Stealth Mode enabled/disabled
			this.Stealth = 1;
			this.Profiles = new List<ProfileRaw>();
			List<List<byte[]>> list_macros = new List<List<byte[]>>();
			for (int i = 0; i < 2; i++)
			{
				HashSet<int> MacroIdSet = MacroIdMap.GetProfileMacroIdSet(i);
				// x[0] is a byte, so the -1 in each set never matches, and a macro whose id is in
				// neither set goes to neither profile.
				list_macros.Add(macros.FindAll(x => MacroIdSet.Contains(x[0])));
			}
			// 2 profiles in device
			for (int i = 0; i < 2; i++)
			{
				// ReadBytes returns fewer than 142 bytes, without throwing, if the data runs
				// short.
				byte[] packet = reader.ReadBytes(142);

				Logger.Trace("Profile {0}:\n{1}", i, string.Join(",", packet));
				var profile = new ProfileRaw { ProfileName = string.Format("{0} {1}",Internationalization.FindString("Legion.Profile"),i + 1), ProfileRawPacket = packet, ProfileMacroData = list_macros[i] };

				this.Profiles.Add(profile);
			}
		}

		/// <summary>
		/// Changes only the stored index; nothing is sent to the device.
		/// </summary>
		public void SetProfileIndex(byte id)
		{
			this.CurrentProfileIndex = id;
		}
	}
}
