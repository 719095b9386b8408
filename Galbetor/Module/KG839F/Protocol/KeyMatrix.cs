using System.Collections.Generic;
using Galbetor.Service;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;

namespace Galbetor.Module.KG839F.Protocol
{
    /// <summary>
    /// KG839F's profile has KG838's format, and so its key matrix.
    /// </summary>
    public class KeyMatrix : KG838.Protocol.KeyMatrix
    {
        public KeyMatrix(PrimitiveDevice device, MacroManager macroManager, byte[] matrix, byte[] macros, ISet<KeyPosition> device_action_matrix)
            : base(device, macroManager, matrix, macros, device_action_matrix)
        {
        }
    }
}
