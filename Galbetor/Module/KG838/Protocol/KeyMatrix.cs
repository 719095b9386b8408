using System;
using System.Collections.Generic;
using System.Linq;
using Galbetor.Module.KG838.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.KG838.Protocol
{
    /// <summary>
    /// The 540-byte key matrix of the profile (bytes 31..570): the base layer in the first 270
    /// bytes and the Fn layer in the last 270, each holding the two-byte KeyboardActionTable code
    /// of device offset n at bytes 2n and 2n+1. KG839F's KeyMatrix is this class. These profiles
    /// carry no macros.
    /// </summary>
    public class KeyMatrix : ReactiveObject
    {
        private const int FnLayerOffset = 270;

        public byte[] Matrix;

        public ISet<IDeviceButtonAction> DeviceMatrix;
        public readonly ISet<KeyPosition> DeviceDefaultActionMatrix;

        private PrimitiveDevice Device;

        public KeyMatrix(PrimitiveDevice device, MacroManager macroManager, byte[] matrix, byte[] macros, ISet<KeyPosition> device_action_matrix)
        {
            Matrix = matrix;
            Device = device;
            DeviceMatrix = new HashSet<IDeviceButtonAction>();
            DeviceDefaultActionMatrix = device_action_matrix;

            foreach (var pos in DeviceDefaultActionMatrix)
            {
                var rkb = new byte[] { matrix[pos.DeviceOffset * 2], matrix[pos.DeviceOffset * 2 + 1] };
                DeviceMatrix.Add(new DeviceButtonAction(pos.DeviceOffset, KeyboardActionTable.GetKeyMatrixAction(rkb), pos.KeyAction));
            }
        }

        public ISet<IDeviceButtonAction> GetKeyMatrix()
        {
            return DeviceMatrix;
        }

        /// <summary>
        /// The Fn layer of a 540-byte matrix; a shorter array gives fewer bytes, down to none.
        /// </summary>
        public static byte[] SetData_Fn(byte[] matrix)
        {
            return matrix.Skip(FnLayerOffset).Take(FnLayerOffset).ToArray();
        }

        /// <summary>
        /// Writes f into the base layer at every position whose default action is that of current
        /// (the space bar stands at two), sends the matrix, and returns the key's layout id, or -1
        /// when f has no code or the key no position.
        /// </summary>
        internal int SetAction(IDeviceButtonAction current, IBareButtonAction f, byte[] defaultProfileData)
        {
            byte[] newScancode = KeyboardActionTable.GetKeyMatrixRaw(f) ?? (f as KBBaseAction)?.Scancode;
            var positions = DeviceDefaultActionMatrix.Where(x => x.KeyAction.Equals(current.DefaultAction)).ToList();
            if (newScancode == null || positions.Count == 0)
                return -1;

            foreach (var pos in positions)
                Array.Copy(newScancode, 0, Matrix, pos.DeviceOffset * 2, 2);
            current.CurrentAction = f;

            Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((Convert.ToBase64String(Matrix), 0), "WriteKeyMatrixPacket");
            return positions[0].Offset;
        }

        /// <summary>
        /// Writes f into the Fn layer of Fn_Matrix at the key's position and returns its layout id,
        /// or -1. The Fn table gives keys 77 and 88 one code, so both resolve to 77, as the view
        /// model's Fn layout reads them. Nothing is sent: the profile writes the Fn matrix.
        /// </summary>
        internal int SetAction_Fn(IDeviceButtonAction current, IBareButtonAction f, byte[] defaultProfileData, byte[] Fn_Matrix)
        {
            byte[] newScancode = KeyboardActionTable.GetKeyMatrixRaw(f) ?? (f as KBBaseAction)?.Scancode;
            int offset = US86LayoutFunction.GetKeyMatrixRaw(current.DefaultAction);
            if (newScancode == null || offset < 0)
                return -1;

            Array.Copy(newScancode, 0, Fn_Matrix, FnLayerOffset + offset * 2, 2);
            current.CurrentAction = f;
            return offset;
        }
    }
}
