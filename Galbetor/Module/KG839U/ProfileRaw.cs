/*
 * Holds a named, typed profile as a raw packet, and Equals compares only the packet bytes.
 */
using Galbetor.Database;
using System;
using System.Linq;

namespace Galbetor.Module.KG839U
{
    public class ProfileRaw : BaseModel ,IEquatable<ProfileRaw>
    {
        public string ProfileName { get; set; }
        public byte[] ProfileRawPacket { get; set; }
        public int ProfileType { get; set; }

        public bool Equals(ProfileRaw other)
        {
            if (ProfileRawPacket.SequenceEqual(other.ProfileRawPacket))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Overwrites bytes 323 and 384 of the stored packet with the input's first, so those bytes
        /// never cause a mismatch.
        /// </summary>
        internal bool CompareWith(byte[] binaryData0)
        {
            this.ProfileRawPacket[323] = binaryData0[323];
            this.ProfileRawPacket[384] = binaryData0[384];
            return ProfileRawPacket.SequenceEqual(binaryData0);

        }
    }
}
