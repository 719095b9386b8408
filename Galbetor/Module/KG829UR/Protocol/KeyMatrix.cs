using System.Collections.Generic;
using Galbetor.Service;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;

namespace Galbetor.Module.KG829UR.Protocol
{
    /// <summary>
    /// The KG829UR keeps its key matrix in the format of the whole KG828 and KG829 family.
    /// </summary>
    public class KeyMatrix : KG828UR.Protocol.KeyMatrix
    {
        public KeyMatrix(PrimitiveDevice device, MacroManager macroManager, byte[] matrix, byte[] macros, ISet<KeyPosition> device_action_matrix)
            : base(device, macroManager, matrix, macros, device_action_matrix)
        {
        }
    }
}
