/*
 * Splits a device sync buffer into two raw profile records. Parse skips one byte, reads the
 * current profile index and a stealth byte, and sorts the given macro blobs into two groups by the
 * ID set MacroIdMap returns for each profile number. It then cuts two 0x8e-byte chunks. Each chunk
 * becomes a ProfileRaw with its macro group and a localized name numbered 1 or 2.
 */
using System.IO;
using NLog;
using System.Collections.Generic;
using ReactiveUI;
using Galbetor.Service;
using Galbetor.UI;
using System.Collections.Concurrent;
using Galbetor.Module.MG646A.Protocol.Layout.Mutation;
using Legion.Haller;
using Galbetor.Module.Common.KeyboardMouse;

namespace Galbetor.Module.MG646A.Protocol
{
    public class SyncPacket
    {

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public int Stealth { get; protected set; }
        public byte CurrentProfileIndex;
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
            // The first byte is skipped, so the profile index is read from offset 1.
            reader.ReadByte();

            CurrentProfileIndex = reader.ReadByte();
            Stealth = reader.ReadByte();
            Stealth = 0x01;

            Profiles = new List<ProfileRaw>();

            var macroGroup = new List<List<byte[]>>();

            for (var i = 0; i < 2; i++)
            {
                // A blob belongs to profile i when its first byte, the macro ID, is in that
                // profile's set. A blob in neither set is dropped, and a blob in both sets goes to
                // both groups.
                var MacroIdSet = MacroIdMap.GetProfileMacroIdSet(i);

                macroGroup.Add(
                    macros.FindAll(x => MacroIdSet.Contains(x[0]))
                );

            }

            for (var i = 0; i < 2; i++)
            {
                // The chunks start at offsets 3 and 145. If the buffer ends early, ReadBytes
                // returns a shorter array instead of throwing.
                var item = reader.ReadBytes(0x8e);

                Logger.Trace("Profile {0}:\n{1}" ,i, string.Join(",",item));

                var profile = new ProfileRaw()
                {
                    ProfileName = string.Format("{0} {1}", Internationalization.FindString("Legion.Profile"), i + 1),
                    ProfileRawPacket = item,
                    ProfileMacroData = macroGroup[i]
                };

                Profiles.Add(profile);
            }

        }

        /// <summary>
        /// Only updates the field; nothing is re-parsed or sent to the device.
        /// </summary>
        public void SetProfileIndex(byte id)
        {
            CurrentProfileIndex = id;
        }
    }
}
