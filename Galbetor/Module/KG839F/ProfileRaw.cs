/*
 * Holds a named, typed raw profile packet and compares packets byte by byte.
 */
using System.Linq;
using Galbetor.Database;
using Galbetor.Service;
using Galbetor.Utility;
using Newtonsoft.Json.Linq;

namespace Galbetor.Module.KG839F
{
    public class ProfileRaw : BaseModel, System.IEquatable<ProfileRaw>
    {
        public string ProfileName { get; set; }
        public byte[] ProfileRawPacket { get; set; }
        public int ProfileType { get; set; }


        /// <summary>
        /// Equality looks only at packet contents; name and type are ignored.
        /// </summary>
        public bool Equals(ProfileRaw other)
        {
            if (Enumerable.SequenceEqual(ProfileRawPacket, other.ProfileRawPacket)) return true;
            return false;
        }

        /// <summary>
        /// Copies bytes 323 and 384 from binaryData0 into this packet before comparing, so those
        /// positions never cause a mismatch and the stored packet is changed. Both arrays need at
        /// least 385 bytes.
        /// </summary>
        internal bool CompareWith(byte[] binaryData0)
        {
            ProfileRawPacket[323] = binaryData0[323];
            ProfileRawPacket[384] = binaryData0[384];
            return ProfileRawPacket.SequenceEqual(binaryData0);
        }
    }
}
