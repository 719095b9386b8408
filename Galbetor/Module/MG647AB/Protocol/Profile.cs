using System.Collections.Generic;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG647AB.Protocol.Layout.Mutation;
using Galbetor.UI.KeyAction.Interface;

namespace Galbetor.Module.MG647AB.Protocol
{
    /// <summary>
    /// The MG647AB's profile is the MG646AB's 93-byte profile; its button codes come from this
    /// module's table, which the bind-key menu fills.
    /// </summary>
    public class Profile : MG646AB.Protocol.Profile
    {
        public Profile(BaseDeviceClient client, ProfileRaw profile_raw, int profile_index) : base(client, profile_raw, profile_index)
        {
        }

        protected override IBareButtonAction GetKeyMatrixAction(byte[] code) => MouseActionTable.GetKeyMatrixAction(code);

        protected override byte[] GetKeyMatrixRaw(IBareButtonAction action) => MouseActionTable.GetKeyMatrixRaw(action);

        protected override IDictionary<IBareButtonAction, byte[]> KeyMatrixMap => MouseActionTable.KeyMatrixMap;
    }
}
