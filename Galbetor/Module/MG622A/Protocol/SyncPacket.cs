/*
 * Splits a device sync buffer into a header, made of one skipped byte, the current profile index
 * and a stealth byte, and two 142-byte profile packets. Each packet is wrapped in a ProfileRaw
 * with a localized name and the macro records whose id belongs to that profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Legion.Haller;
using Galbetor.Module.MG622A.Protocol.Layout.Mutation;
using Galbetor.Service;
using NLog;
using Galbetor.Module.Common.KeyboardMouse;

namespace Galbetor.Module.MG622A.Protocol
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
			ProfilesData = profile_data;
			var reader = new BinaryReader(new MemoryStream(profile_data));
			Device = device;
			Parse(reader, macros);
		}

		private void Parse(BinaryReader reader, List<byte[]> macros)
		{
			var skip = reader.ReadByte();
			CurrentProfileIndex = reader.ReadByte();
			Stealth = reader.ReadByte();
			// The byte read above is consumed, but Stealth always ends up as 1.
			Stealth = 1;

			Profiles = new List<ProfileRaw>();
			var splitted_macros = new List<List<byte[]>>();
			for (int i = 0; i < 2; i++)
			{
				var MacroIdSet = MacroIdMap.GetProfileMacroIdSet(i);
				// Records are grouped by their first byte, the macro id; a record whose id is in
				// neither profile's set is dropped.
				splitted_macros.Add(macros.FindAll(x => MacroIdSet.Contains(x[0])));
			}
			for (int i = 0; i < 2; i++)
			{
				byte[] profile_data = reader.ReadBytes(142);
				Logger.Trace("Profile {0}:\n{1}", i, string.Join(",", profile_data));
				var profile = new ProfileRaw
				{
					ProfileName = string.Format("{0} {1}", Internationalization.FindString("Legion.Profile"), i + 1),
					ProfileRawPacket = profile_data,
					ProfileMacroData = splitted_macros[i]
				};
				Profiles.Add(profile);
			}
		}

		public void SetProfileIndex(byte id)
		{
			// Only changes the field; nothing is serialized or sent.
			CurrentProfileIndex = id;
		}
	}
}
