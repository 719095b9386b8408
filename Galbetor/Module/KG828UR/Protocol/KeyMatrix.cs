using System;
using System.Collections.Generic;
using System.Linq;
using Galbetor.Module.KG828UR.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.KG828UR.Protocol
{
    /// <summary>
    /// The 256-byte key matrix of the KG828 and KG829 keyboards: 128 slots of two bytes, the slot
    /// being a key's device offset, each holding the code of KeyboardActionTable that the key sends.
    /// The other modules of the family derive from this class.
    /// </summary>
    public class KeyMatrix : ReactiveObject
    {
        public byte[] Matrix;

        public ISet<IDeviceButtonAction> DeviceMatrix;
        public readonly ISet<KeyPosition> DeviceDefaultActionMatrix;

        private PrimitiveDevice Device;

        /// <summary>
        /// These keyboards keep no macros, so macros is empty and macroManager unused.
        /// </summary>
        public KeyMatrix(PrimitiveDevice device, MacroManager macroManager, byte[] matrix, byte[] macros, ISet<KeyPosition> device_action_matrix)
        {
            Matrix = matrix;
            Device = device;
            DeviceDefaultActionMatrix = device_action_matrix;
            DeviceMatrix = new HashSet<IDeviceButtonAction>();
            foreach (var pos in DeviceDefaultActionMatrix)
            {
                var code = new[] { Matrix[pos.DeviceOffset * 2], Matrix[pos.DeviceOffset * 2 + 1] };
                // A code the table lacks keeps its bytes, named from them.
                var action = KeyboardActionTable.GetKeyMatrixAction(code) ?? new KBBaseAction(code);
                DeviceMatrix.Add(new DeviceButtonAction(pos.DeviceOffset, action, pos.KeyAction));
            }
        }

        public ISet<IDeviceButtonAction> GetKeyMatrix()
        {
            return DeviceMatrix;
        }

        /// <summary>
        /// Writes f's code into the slot of the key whose default action is current's, sends the
        /// matrix and returns the key's layout id; -1 when the key or the code is unknown, and
        /// nothing is written.
        /// </summary>
        public int SetAction(IDeviceButtonAction current, IBareButtonAction f, byte[] defaultProfileData)
        {
            var pos = DeviceDefaultActionMatrix.FirstOrDefault(x => x.KeyAction.Equals(current.DefaultAction));
            var code = KeyboardActionTable.GetKeyMatrixRaw(f);
            if (pos == null || code == null) return -1;

            Matrix[pos.DeviceOffset * 2] = code[0];
            Matrix[pos.DeviceOffset * 2 + 1] = code[1];
            current.CurrentAction = f;

            Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((Convert.ToBase64String(Matrix), 0), "WriteKeyMatrixPacket");
            return pos.Offset;
        }
    }
}
