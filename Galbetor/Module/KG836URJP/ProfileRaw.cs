/*
 * Stores a profile's name, type and raw packet bytes, and compares profiles by those bytes.
 */
using System;
using Galbetor.Database;
using System.Linq;

namespace Galbetor.Module.KG836URJP
{
    public class ProfileRaw : BaseModel, IEquatable<ProfileRaw>
    {
        public string ProfileName { get; set; }

        public byte[] ProfileRawPacket { get; set; }

        public int ProfileType { get; set; }

        public ProfileRaw()
        {

        }
        /// <summary>
        /// Name and type are ignored, so profiles are equal when their packets match byte for byte.
        /// </summary>
        public bool Equals(ProfileRaw other)
        {
            if (ProfileRawPacket.SequenceEqual(other.ProfileRawPacket))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bytes 323 and 384 are copied from the argument into this packet in place, so those
        /// positions always match and the stored packet changes.
        /// </summary>
        internal bool CompareWith(byte[] binaryData0)
        {
            ProfileRawPacket[323] = binaryData0[323];
            ProfileRawPacket[384] = binaryData0[384];
            return ProfileRawPacket.SequenceEqual(binaryData0);
        }
    }
}
