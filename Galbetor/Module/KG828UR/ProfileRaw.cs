/*
 * Holds a named raw profile packet as a database model. Two profiles are equal when their packets
 * match byte for byte.
 */
using LiteDB;
using Galbetor.Database;
using System;
using System.Linq;
using System.Windows;
using Galbetor.Service;

namespace Galbetor.Module.KG828UR
{
    public class ProfileRaw : BaseModel, IEquatable<ProfileRaw>
    {
        public string ProfileName { get; set; }
        public Byte[] ProfileRawPacket { get; set; }

        public ProfileRaw()
        {

        }

        public bool Equals(ProfileRaw other)
        {
            if (other == null)
            {
                return false;
            }

            // The packets are compared element by element, and ProfileName is ignored.
            if(Enumerable.SequenceEqual(this.ProfileRawPacket, other.ProfileRawPacket))
            {
                return true;
            }
            return false;
        }

        internal bool CompareWith(byte[] binaryData0)
        {
            // This copies bytes 322 and 384 from the incoming data, so those two positions never
            // change the result. It also changes this object's packet.
            this.ProfileRawPacket[322] = binaryData0[322];
            this.ProfileRawPacket[384] = binaryData0[384];
            return Enumerable.SequenceEqual(this.ProfileRawPacket, binaryData0);
        }
    }
}
