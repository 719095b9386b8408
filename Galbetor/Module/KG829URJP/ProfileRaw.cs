/*
 * Holds a named raw profile packet stored as a BaseModel. Equality and comparison look only at the
 * packet bytes, never at ProfileName.
 */
using System;
using System.Linq;
using Galbetor.Database;

namespace Galbetor.Module.KG829URJP
{
    public class ProfileRaw : BaseModel, IEquatable<ProfileRaw>
    {
        public string ProfileName
        {
            get; set;
        }

        public byte[] ProfileRawPacket
        {
            get; set;
        }

        public ProfileRaw() { }

        /// <summary>
        /// Two profiles are equal when their packets hold identical bytes in the same order.
        /// </summary>
        public bool Equals(ProfileRaw other)
        {
            if (ProfileRawPacket.SequenceEqual(other.ProfileRawPacket))
            {
                return true;
            } else
            {
                return false;
            }
        }

        internal bool CompareWith(byte[] binaryData0)
        {
            // Bytes 322 and 384 of the stored packet are first overwritten with the incoming
            // values, so those positions never cause a mismatch and the stored packet keeps the
            // copied bytes afterwards. Both arrays need at least 385 bytes.
            ProfileRawPacket[322] = binaryData0[322];
            ProfileRawPacket[384] = binaryData0[384];
            return ProfileRawPacket.SequenceEqual(binaryData0);
        }
    }
}
