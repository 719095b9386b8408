/*
 * Holds a named profile as a raw byte packet; equality compares packet bytes only, ignoring the
 * name.
 */
using LiteDB;
using System;
using System.IO.Compression;
using System.Linq;

namespace Galbetor.Module.KG829U {
    public class ProfileRaw : Database.BaseModel, IEquatable<ProfileRaw> {

        public string ProfileName { get; set; }

        public byte[] ProfileRawPacket { get; set; }

        public ProfileRaw() { }

        public bool Equals(ProfileRaw other) {
            if (ProfileRawPacket.SequenceEqual(other.ProfileRawPacket)) return true;
            return false;
        }

        /// <summary>
        /// Bytes 322 and 384 are first copied into the stored packet, so they never cause a
        /// mismatch.
        /// </summary>
        internal bool CompareWith(byte[] binaryData0) {
            ProfileRawPacket[322] = binaryData0[322];
            ProfileRawPacket[384] = binaryData0[384];
            return ProfileRawPacket.SequenceEqual(binaryData0);
        }
    }
}
