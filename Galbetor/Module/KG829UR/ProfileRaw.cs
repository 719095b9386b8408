/*
 * Holds a named profile's raw packet bytes and compares profiles by those bytes alone.
 */
using System;
using System.Linq;
using Galbetor.Database;

namespace Galbetor.Module.KG829UR
{
    /// <summary>
    /// Raw表达：给交互程序用的。交互程序z再将其转为PriamryDevice想要的格式。
    /// </summary>
    public class ProfileRaw : BaseModel, IEquatable<ProfileRaw>
    {
        public string ProfileName { get; set; }
        public byte[] ProfileRawPacket { get; set; }

        public ProfileRaw()
        {
        }

        public bool Equals(ProfileRaw other)
        {
            // The profile name plays no part in equality.
            if(this.ProfileRawPacket.SequenceEqual(other.ProfileRawPacket))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the argument's bytes at 322 and 384 into this packet before comparing, so the
        /// stored packet itself is changed.
        /// </summary>
        internal bool CompareWith(byte[] binaryData0)
        {
            // 要跳过 Macro 区
            ProfileRawPacket[322] = binaryData0[322];
            ProfileRawPacket[384] = binaryData0[384];

            // Arrays of different lengths never compare equal.
            return this.ProfileRawPacket.SequenceEqual(binaryData0);
        }
    }
}
