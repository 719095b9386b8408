/*
 * Splits a device sync buffer into per-profile raw blocks. After a three-byte header it reads two
 * 0x8E-byte profile blocks and pairs each with the macro blobs whose id byte is in that profile's
 * id set; Profile later decodes each resulting ProfileRaw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galbetor.Module.MG638.Protocol.Layout.Mutation;   
using Galbetor.Service;
using Legion.Haller;
using NLog;
using Galbetor.Module.Common.KeyboardMouse;

namespace Galbetor.Module.MG638.Protocol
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
            // The header's first byte is skipped, the second is the active profile and the third
            // is stealth, which is then overwritten with 1.
            reader.ReadByte();
            CurrentProfileIndex = reader.ReadByte();
            Stealth = reader.ReadByte();

            Stealth = 1;

            Profiles = new List<ProfileRaw>();

            var profile_macros = new List<List<byte[]>>();
            for (var i = 0; i < 2; i++)
            {
                var macroIdSet = MacroIdMap.GetProfileMacroIdSet(i);

                // A macro blob's first byte is its id; a blob whose id is in neither profile's set
                // is left out.
                profile_macros.Add(macros.FindAll((x) => macroIdSet.Contains(x[0])));
            }

            for (var i = 0; i < 2; i++)
            {
                // On a short buffer, ReadBytes returns fewer bytes instead of throwing.
                var profile_raw_data = reader.ReadBytes(0x8E);
                Logger.Trace("Profile {0}:\n{1}", i, string.Join(",", profile_raw_data));
                var profile = new ProfileRaw()
                {
                    ProfileName = $"{Internationalization.FindString("Legion.Profile")} {i+1}",
                    ProfileRawPacket = profile_raw_data,
                    ProfileMacroData = profile_macros[i]
                };

                Profiles.Add(profile);
            }
        }

        public void SetProfileIndex(byte id)
        {
            // Only the field changes; no message is sent to the device.
            CurrentProfileIndex = id;
        }


    }
}
