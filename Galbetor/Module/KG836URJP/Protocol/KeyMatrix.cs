using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galbetor.Module.KG836URJP.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.KG836URJP.Protocol
{
    /// <summary>
    /// Decodes the 320-byte key matrix (five 64-byte blocks, each a 4-byte header and 30 two-byte
    /// cells) into DeviceMatrix, and writes edits back into Matrix. The Fn layer has the same cells.
    /// </summary>
    public class KeyMatrix : ReactiveUI.ReactiveObject
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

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

            // Empty cells (00 00) and cells without a key (FF FF) are skipped; the others are the
            // keys 0 to 70 in order.
            var reader = new BinaryReader(new MemoryStream(SetData(matrix)));
            for (int i = 0; i < DeviceDefaultActionMatrix.Count; i++)
            {
                byte[] rkb = reader.ReadBytes(2);
                if ((rkb[0] == 0 && rkb[1] == 0) || (rkb[0] == 0xFF && rkb[1] == 0xFF))
                {
                    i--;
                    continue;
                }
                var pos = DeviceDefaultActionMatrix.FirstOrDefault(x => x.DeviceOffset == i);
                if (pos == null)
                {
                    Logger.Trace("Ignore device offset {0}", i);
                    continue;
                }
                DeviceMatrix.Add(new DeviceButtonAction(pos.DeviceOffset, KeyboardActionTable.GetKeyMatrixAction(rkb), pos.KeyAction));
            }
        }

        public ISet<IDeviceButtonAction> GetKeyMatrix()
        {
            return DeviceMatrix;
        }

        /// <summary>
        /// Sets a key of the normal layer and sends the matrix. The cell is where the default
        /// profile holds the key's default code. Returns the key's layout index, or -1.
        /// </summary>
        internal int SetAction(IDeviceButtonAction current, IBareButtonAction f, byte[] defaultProfileData)
        {
            int offset = -1;
            if (f is KBBaseAction key)
            {
                offset = US71LayoutKeyboard.GetKeyMatrixRaw(current.DefaultAction);
                byte[] newScancode = KeyboardActionTable.GetKeyMatrixRaw(key) ?? key.Scancode;
                var foffset = GetKeyCell(defaultProfileData, current.DefaultAction);
                if (foffset < 0) return -1;

                Matrix[foffset] = newScancode[0];
                Matrix[foffset + 1] = newScancode[1];
                current.CurrentAction = f;
                WriteKeyMatrixPacket();
            }
            return offset;
        }

        /// <summary>
        /// Sets a key of the Fn layer in Fn_Matrix only; the caller sends it. The cell is the one
        /// the key has in the normal layer. Returns the key's layout index, or -1.
        /// </summary>
        internal int SetAction_Fn(IDeviceButtonAction current, IBareButtonAction f, byte[] defaultProfileData, byte[] Fn_Matrix)
        {
            int offset = -1;
            if (f is KBBaseAction key)
            {
                offset = US86LayoutFunction.GetKeyMatrixRaw(current.DefaultAction);
                var normal = US71LayoutKeyboard.KeyMatrix.FirstOrDefault(x => x.Offset == offset);
                if (normal == null) return -1;
                var foffset = GetKeyCell(defaultProfileData, normal.KeyAction);
                if (foffset < 0) return -1;

                // Codes the table lacks (two-byte Fn defaults) are written as they are.
                byte[] newScancode = KeyboardActionTable.GetKeyMatrixRaw(key) ?? key.Scancode;
                Fn_Matrix[foffset] = newScancode[0];
                Fn_Matrix[foffset + 1] = newScancode[1];
                current.CurrentAction = f;
            }
            return offset;
        }

        /// <summary>
        /// Sends only when the matrix differs from the one last sent.
        /// </summary>
        protected void WriteKeyMatrixPacket()
        {
            var base64 = Convert.ToBase64String(Matrix);
            if (String.Compare(base64, buffered_matrix_packet) != 0)
            {
                buffered_matrix_packet = base64;
                Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((buffered_matrix_packet, 0), "WriteKeyMatrixPacket");
            }
            else
            {
                Logger.Trace("Ignore Write");
            }
        }

        private string buffered_matrix_packet = null;

        /// <summary>
        /// Drops the 4-byte header of each 64-byte block and packs the cells.
        /// </summary>
        public byte[] SetData(byte[] mBytes)
        {
            byte[] cells = new byte[mBytes.Length / 64 * 60];
            for (int i = 0; i < mBytes.Length / 64; i++)
            {
                Array.Copy(mBytes, 4 + i * 64, cells, i * 60, 60);
            }
            return cells;
        }

        /// <summary>
        /// The byte offset, in the first 320 bytes of the default profile, of the cell holding the
        /// action's code, or -1.
        /// </summary>
        private static int GetKeyCell(byte[] defaultProfileData, IBareButtonAction action)
        {
            byte[] code = KeyboardActionTable.GetKeyMatrixRaw(action);
            for (int offset = 0; offset < 320; offset += 2)
            {
                if (defaultProfileData[offset] == code[0] && defaultProfileData[offset + 1] == code[1])
                {
                    return offset;
                }
            }
            return -1;
        }
    }
}
