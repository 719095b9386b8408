/*
 * Holds a profile's name, type and raw packet as a database model, and decides equality by the
 * packet bytes alone.
 */
using System;
using Galbetor.Database;
using LiteDB;
using System.Linq;

namespace Galbetor.Module.KG837URJP
{
    public class ProfileRaw : BaseModel, IEquatable<ProfileRaw>
    {
        public string ProfileName { get; set; }
        public byte[] ProfileRawPacket { get; set; }
        public int ProfileType { get; set; }
        public ProfileRaw() : base()
        {

        }
        /// <summary>
        /// Name and type are ignored, so two profiles with identical packets count as equal.
        /// </summary>
        public bool Equals(ProfileRaw other)
        {
            if (other is null)
                return false;

            if (ProfileRawPacket.SequenceEqual(other.ProfileRawPacket))
                return true;

            return false;
        }
        /// <summary>
        /// Copies the bytes at 0x143 and 0x180 from the given data into this packet before
        /// comparing. Those two positions can never cause a mismatch, this packet is changed, and
        /// both arrays need more than 0x180 bytes.
        /// </summary>
        internal bool CompareWith(byte[] binaryData0)
        {
            ProfileRawPacket[0x143] = binaryData0[0x143];
            ProfileRawPacket[0x180] = binaryData0[0x180];
            return ProfileRawPacket.SequenceEqual(binaryData0);
        }
    }
}
