using System.Collections.Generic;
using Galbetor.Database.Macro.Interface;

namespace Galbetor.Database.Macro
{
    /// <summary>
    /// A named macro, stored in the device's LiteDB database: its steps in order.
    /// </summary>
    public class MacroModel : BaseModel
    {
        public string Name { get; set; }

        public List<IMacroAction> MacroActionSequence { get; set; }
    }
}
