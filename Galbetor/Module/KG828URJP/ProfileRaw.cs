/*
 * Keeps a profile name with its serialized profile bytes and compares a stored packet with another
 * profile or with raw data.
 */
using System;
using System.Linq;
using Galbetor.Database;

namespace Galbetor.Module.KG828URJP
{
    public class ProfileRaw : BaseModel, IEquatable<ProfileRaw>
    {
        #region UIBinding
        public string ProfileName { get; set; }
        #endregion


        #region RAW DATA TYPE
        public byte[] ProfileRawPacket { get; set; }
        #endregion
        /// <summary>
        /// This class contains serialized device profile data converted to bytes array
        /// </summary>
        #region Constructor
        public ProfileRaw() { }
        #endregion

        #region Comparison
        public bool Equals(ProfileRaw other)
        {
            if (ProfileRawPacket.SequenceEqual(other.ProfileRawPacket)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies bytes 322 and 384 from the incoming data into the stored packet before comparing,
        /// so those offsets never count as a difference and the stored packet keeps the copied
        /// values.
        /// </summary>
        internal bool CompareWith(byte[] binaryData0)
        {
            ProfileRawPacket[322] = binaryData0[322];
            ProfileRawPacket[384] = binaryData0[384];
            return ProfileRawPacket.SequenceEqual(binaryData0);
        }
        #endregion
    }
}
