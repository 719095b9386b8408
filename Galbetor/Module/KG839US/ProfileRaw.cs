/*
 * Holds a named, typed raw profile packet and compares packets by their bytes.
 */
using Galbetor.Database;
using System;
using System.Linq;

namespace Galbetor.Module.KG839US
{
    public class ProfileRaw : BaseModel, IEquatable<ProfileRaw>
    {
        public String ProfileName { get; set; }
        public Byte[] ProfileRawPacket { get; set; }
        public int ProfileType { get; set; }

        public ProfileRaw()
        {

        }

        /// <summary>
        /// Equality looks only at packet contents and ignores name and type.
        /// </summary>
        public bool Equals(ProfileRaw other)
        {
            if (ProfileRawPacket.SequenceEqual(other.ProfileRawPacket))
                return true;
            return false;
        }

        internal bool CompareWith(byte[] binaryData0)
        {
            // These two bytes are copied from the argument so they never affect the result, which
            // changes the stored packet in place.
            this.ProfileRawPacket[323] = binaryData0[323];
            this.ProfileRawPacket[384] = binaryData0[384];
            return this.ProfileRawPacket.SequenceEqual(binaryData0);
        }
    }
}
