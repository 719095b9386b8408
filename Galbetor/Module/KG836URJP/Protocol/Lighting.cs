using System.Collections.Generic;
using System.IO;
using Galbetor.Service;
using Galbetor.UI.KeyLayout;
using Galbetor.Utility;

namespace Galbetor.Module.KG836URJP.Protocol
{
    /// <summary>
    /// KG836URJP's lighting block has KG837URJP's 64-byte layout and effects; only the colour
    /// history is its own.
    /// </summary>
    public class Lighting : KG837URJP.Protocol.Lighting
    {
        public Lighting(BinaryReader reader, ISet<KeyPosition> Matrix, PrimitiveDevice device) : base(reader, Matrix, device)
        {
            ColorHistoryDbPath = CommonPath.GetFilePath("legion_user_KG836URJP_color.db");
        }
    }
}
