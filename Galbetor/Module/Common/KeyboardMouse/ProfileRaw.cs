using System.Collections.Generic;
using Galbetor.Database;

namespace Galbetor.Module.Common.KeyboardMouse
{
    /// <summary>
    /// A mouse profile as stored in the module's LiteDB file: the profile packet, and beside it
    /// the stored form of each macro its buttons hold (the macro id, then its steps).
    /// </summary>
    public class ProfileRaw : BaseModel
    {
        public string ProfileName { get; set; }
        public byte[] ProfileRawPacket { get; set; }
        public List<byte[]> ProfileMacroData { get; set; }
    }
}
