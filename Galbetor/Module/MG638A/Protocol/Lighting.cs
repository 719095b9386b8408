using System.IO;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Service;

namespace Galbetor.Module.MG638A.Protocol
{
    /// <summary>
    /// The MG638A's lighting block is the family's (MG646A's).
    /// </summary>
    public class Lighting : MG646A.Protocol.Lighting
    {
        public Lighting(PrimitiveDevice device, BinaryReader reader, ProfileRaw profile) : base(device, reader, profile)
        {
        }
    }
}
