/*
 * Holds a named raw profile packet; equality depends only on the packet bytes, never on
 * ProfileName.
 */
using System;
using System.Linq;

namespace Galbetor.Module.KG828U
{
    public class ProfileRaw : Database.BaseModel, IEquatable<ProfileRaw>
    {
        public string ProfileName { get; set; }
        public byte[] ProfileRawPacket { get; set; }
        public ProfileRaw() { }

        public bool Equals(ProfileRaw other)
        {
            if (other == null)
                return false;
            if (ProfileRawPacket.SequenceEqual(other.ProfileRawPacket))
                return true;
            else
                return false;
        }

        internal bool CompareWith(byte[] binaryData0)
        {
            // After these copies, bytes 322 and 384 cannot cause a mismatch, and this packet keeps
            // the copied values.
            ProfileRawPacket[322] = binaryData0[322];
            ProfileRawPacket[384] = binaryData0[384];
            return ProfileRawPacket.SequenceEqual(binaryData0);
        }
    }
}
