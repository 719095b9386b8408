/*
 * Stores a named, typed profile as a raw byte packet and compares packets byte by byte.
 */
using System.Linq;
using Galbetor.Database;

namespace Galbetor.Module.KG837UR
{
    public class ProfileRaw : BaseModel, System.IEquatable<ProfileRaw>
    {
        public string ProfileName { get; set; }

        public byte[] ProfileRawPacket { get; set; }

        public int ProfileType { get; set; }

        public ProfileRaw()
        {

        }

        public bool Equals(ProfileRaw other)
        {
            if (Enumerable.SequenceEqual(ProfileRawPacket, other.ProfileRawPacket))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Bytes 323 and 384 are copied in first so they never cause a mismatch. This changes the
        /// stored packet, and both arrays need at least 385 bytes.
        /// </summary>
        internal bool CompareWith(byte[] binaryData0)
        {
            ProfileRawPacket[323] = binaryData0[323];
            ProfileRawPacket[384] = binaryData0[384];
            return Enumerable.SequenceEqual(ProfileRawPacket, binaryData0);
        }
    }
}
