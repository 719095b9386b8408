/*
 * Translates between the keyboard's raw key-assignment buffer and the app's button-action model,
 * and encodes edits back into bytes for the device. The constructor walks the 2-byte key entries.
 * Plain entries become key actions; entries marked 0x09 become macro models decoded from 256-byte
 * blocks of the macro buffer. Both fill DeviceMatrix and MacrosMap. SetAction patches Matrix in
 * place and calls WriteKeyMatrixPacket, which joins Matrix with the blocks in Macros and posts
 * them on the device's MessageBus only when the Base64 form differs from the last one sent. Macros
 * is filled only by RebuildMacroData, so macro edits reach the packet only after it has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galbetor.Database.Macro;
using Galbetor.Database.Macro.Interface;
using Galbetor.Module.KG837URJP.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using NLog;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.KG837URJP.Protocol
{
    /// <summary>
    /// Holds one device's decoded key matrix together with the raw Matrix bytes and macro blocks
    /// that are needed to send changes back.
    /// </summary>
    public class KeyMatrix : ReactiveUI.ReactiveObject
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This is the caller's array itself, not a copy, with two bytes per key slot; SetAction
        /// and RebuildMacroData overwrite pairs in place, and WriteKeyMatrixPacket sends the whole
        /// array first in the packet.
        /// </summary>
        public byte[] Matrix;
        /// <summary>
        /// Encoded 256-byte macro blocks in macro-id order, rebuilt from MacrosMap by
        /// RebuildMacroData and appended after Matrix when a packet is written.
        /// </summary>
        public List<byte[]> Macros;

        // Map<device offset, macro data>
        public Dictionary<int, MacroModel> MacrosMap;

        /// <summary>
        /// One decoded action per key entry that has a matching KeyPosition; filled by the
        /// constructor and returned by GetKeyMatrix.
        /// </summary>
        public ISet<IDeviceButtonAction> DeviceMatrix;
        /// <summary>
        /// The constructor matches entry indices against DeviceOffset here, and FindPosition
        /// matches default actions against it.
        /// </summary>
        public readonly ISet<KeyPosition> DeviceDefaultActionMatrix;
        /// <summary>
        /// Counts macros found while decoding, including ones replaced by the empty fallback.
        /// </summary>
        public int CurrentInUsedMacroCount = 0;

        /// <summary>
        /// Supplies the keyboard layout and the DevicePath used to resolve the device's MessageBus.
        /// </summary>
        private PrimitiveDevice Device;

        // usb hid usage tables
        private static readonly List<byte[]> KeyboardMacroPatch_USB_HID = new List<byte[]>
        {
            new byte[] { 0xE1 }, // Shift (LEFT)
            new byte[] { 0xE4 }, // Shift (RIGHT)
            new byte[] { 0xE0 }, // Control (LEFT)
            new byte[] { 0xE3 }, // Win (LEFT)
            new byte[] { 0xE6 }, // Win (RIGHT)
            new byte[] { 0xE7 }, // Control (RIGHT)
            new byte[] { 0xE2 }, // Alt (LEFT)
            new byte[] { 0xE5 }  // Alt (Right)
        };

        /// <summary>
        /// Index-aligned with KeyboardMacroPatch_USB_HID: ConvertFromTableToTable pairs entries by
        /// position, so reordering either list alone breaks both directions; for example {0xE0,
        /// 0x38} at index 7 maps to {0xE5}.
        /// </summary>
        private static readonly List<byte[]> KeyboardMacroPatch_PS2 = new List<byte[]>
        {
            new byte[] { 0x2A }, // Shift (LEFT) 
            new byte[] { 0x36 }, // Shift (RIGHT) 
            new byte[] { 0x1D }, // Control (LEFT) 
            new byte[] { 0xE0, 0x1D }, // Win (LEFT) 
            new byte[] { 0xE0, 0x5B }, // Win (RIGHT) 
            new byte[] { 0xE0, 0x5C }, // Control (RIGHT) 
            new byte[] { 0x38 }, // Alt (LEFT) 
            new byte[] { 0xE0, 0x38 } // Alt (Right) 
        };

        /// <summary>
        /// Returns the KeyPosition whose default action equals the action's DefaultAction, or null
        /// when none matches.
        /// </summary>
        protected KeyPosition FindPosition(IDeviceButtonAction da) =>
            DeviceDefaultActionMatrix.FirstOrDefault(x => x.KeyAction.Equals(da.DefaultAction));

        /// <summary>
        /// matrix holds the key entries in 64-byte chunks; macros holds 256-byte macro blocks
        /// addressed by a 1-based id, with id 1 starting at byte 0.
        /// </summary>
        public KeyMatrix(PrimitiveDevice device, MacroManager macroManager, byte[] matrix, byte[] macros, ISet<KeyPosition> device_action_matrix)
        {
            Matrix = matrix;
            MacrosMap = new Dictionary<int, MacroModel>();
            Macros = new List<byte[]>();
            Device = device;
            var messageBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);

            DeviceMatrix = new HashSet<IDeviceButtonAction>();
            DeviceDefaultActionMatrix = device_action_matrix;

            // The reader works on SetData's copy, in which each 64-byte chunk has lost its first 4
            // bytes and ends in 4 zero bytes.
            var memoryStream = new MemoryStream(SetData(matrix));
            BinaryReader binaryReader = new BinaryReader(memoryStream);
            int layout = KG837URJPExtra.GetKG837URJPKeyboardLayout(Device);

            // Device codes in this set stand for mouse actions inside a macro record; any other
            // non-zero code is treated as a keyboard key.
            var mousePressKeys = new HashSet<byte>(KeyboardActionTable.MacroMouseButtonMap.Values);

            // i counts accepted entries, not pairs read: both skip branches below undo the
            // increment, so i equals the entry's device offset.
            for (int i = 0; i < 89; i++)
            {
                byte[] rkb = binaryReader.ReadBytes(2);

                // Zero pairs include the two pairs of padding at bytes 60 to 63 of each chunk that
                // SetData leaves; they are skipped without using an index.
                if (rkb[0] == 0 && rkb[1] == 0)
                {
                    i--;
                    Logger.Trace("Ignore device offset empty {0}", i);
                    continue;
                }

                // 0xFF 0xFF pairs are also skipped without using an index.
                if (rkb[0] == 0xFF && rkb[1] == 0xFF)
                {
                    i--;
                    continue;
                }

                // An entry with no matching KeyPosition still uses up index i but adds nothing to
                // DeviceMatrix.
                var pos = DeviceDefaultActionMatrix.FirstOrDefault(x => x.DeviceOffset == i);
                if (pos == null)
                {
                    Logger.Trace("Ignore device offset {0}", i);
                    continue;
                }

                // Macro
                if (rkb[1] == 0x09)
                {
                    // The first byte is a 1-based macro id selecting a 256-byte block; for example
                    // {0x03, 0x09} gives (3 - 1) * 256 = 512.
                    int offset = (rkb[0] - 1) * 256;

                    // Any exception while decoding, such as an index past the end of macros,
                    // replaces the macro with an empty one named Macro.
                    try
                    {
                        var macroActions = new List<IMacroAction>();

                        // Each record is 4 bytes: a type byte (0x00 press, 0x10 release), a device
                        // code, and a big-endian delay.
                        for (int j = offset + 4; // Skip M_ MacroInit PacketState Data by 4 byte
                            j < offset + 4 + 256; j += 4)
                        {
                            // A zero code marks the end of the recorded actions.
                            if (macros[j + 1] == 0) break;
                            if (!mousePressKeys.Contains(macros[j + 1]))
                            {
                                // Keyboard codes are stored in the block as USB HID usages and
                                // converted to PS/2 set 1 for the model; RebuildMacroData converts
                                // them back.
                                byte[] scancode = ConvertToPS2Set1(new[] { macros[j + 1] }, layout);
                                // A type byte that is neither 0x10 nor 0x00 adds no action, but
                                // the record's interval below is still added.
                                if (macros[j + 0] == 0x10)
                                {
                                    macroActions.Add(new MacroReleaseKeyboardAction
                                    {
                                        Scancode = scancode
                                    });
                                }
                                else if (macros[j + 0] == 0x00)
                                {
                                    macroActions.Add(new MacroPressKeyboardAction
                                    {
                                        Scancode = scancode
                                    });
                                }
                            }
                            else
                            {
                                // Release codes cover buttons 0xF0 to 0xF5 except 0xF3; wheel
                                // codes are decoded only as presses, and a code with no case adds
                                // no action.
                                if (macros[j + 0] == 0x10)
                                {
                                    // release
                                    switch (macros[j + 1])
                                    {
                                        case 0xF0:
                                            macroActions.Add(new MacroReleaseMouseButtonAction
                                            {
                                                Scancode = System.Windows.Input.MouseButton.Left
                                            });
                                            break;

                                        case 0xF1:
                                            macroActions.Add(new MacroReleaseMouseButtonAction
                                            {
                                                Scancode = System.Windows.Input.MouseButton.Right
                                            });
                                            break;

                                        case 0xF2:
                                            macroActions.Add(new MacroReleaseMouseButtonAction
                                            {
                                                Scancode = System.Windows.Input.MouseButton.Middle
                                            });
                                            break;

                                        // 0xF4 decodes to XButton2 and 0xF5 to XButton1, the same
                                        // as in the press branch.
                                        case 0xF4:
                                            macroActions.Add(new MacroReleaseMouseButtonAction
                                            {
                                                Scancode = System.Windows.Input.MouseButton.XButton2
                                            });
                                            break;

                                        case 0xF5:
                                            macroActions.Add(new MacroReleaseMouseButtonAction
                                            {
                                                Scancode = System.Windows.Input.MouseButton.XButton1
                                            });
                                            break;
                                    }
                                }
                                else if (macros[j + 0] == 0x00)
                                {
                                    switch (macros[j + 1])
                                    {
                                        case 0xF0:
                                            macroActions.Add(new MacroPressMouseButtonAction
                                            {
                                                Scancode = System.Windows.Input.MouseButton.Left
                                            });
                                            break;

                                        case 0xF1:
                                            macroActions.Add(new MacroPressMouseButtonAction
                                            {
                                                Scancode = System.Windows.Input.MouseButton.Right
                                            });
                                            break;

                                        case 0xF2:
                                            macroActions.Add(new MacroPressMouseButtonAction
                                            {
                                                Scancode = System.Windows.Input.MouseButton.Middle
                                            });
                                            break;

                                        case 0xF4:
                                            macroActions.Add(new MacroPressMouseButtonAction
                                            {
                                                Scancode = System.Windows.Input.MouseButton.XButton2
                                            });
                                            break;

                                        case 0xF5:
                                            macroActions.Add(new MacroPressMouseButtonAction
                                            {
                                                Scancode = System.Windows.Input.MouseButton.XButton1
                                            });
                                            break;

                                        case 0xF6:
                                            macroActions.Add(new MacroMouseWheelUpAction());
                                            break;

                                        case 0xF7:
                                            macroActions.Add(new MacroMouseWheelDownAction());
                                            break;
                                    }
                                }
                            }
                            // The delay is stored divided by 10: bytes 0x00 0x32 give 50 * 10 =
                            // 500. Because every record adds an interval, the sequence alternates
                            // action and interval.
                            var interval = (uint)((macros[j + 2] << 8) | macros[j + 3]) * 10;
                            macroActions.Add(new MacroIntervalAction
                            {
                                Interval = interval
                            });
                        }

                        // The macro manager resolves the decoded sequence to a MacroModel, which
                        // is stored under the slot's device offset.
                        var model = macroManager.FindByMacroActionSequence(macroActions);
                        CurrentInUsedMacroCount++;
                        MacrosMap.Add(pos.DeviceOffset, model);

                        // MacroAction keeps the raw entry pair rkb, which carries the macro id.
                        var macroAction = new MacroAction(macroManager, rkb, model);
                        Logger.Trace("macon {0} at {1}", model.Name, pos.Offset);

                        var button_action = new DeviceButtonAction(pos.DeviceOffset, macroAction, pos.KeyAction);
                        DeviceMatrix.Add(button_action);
                    }
                    catch (Exception)
                    {
                        // fallback, empty macro
                        var macroActionSequence = new List<IMacroAction>();
                        // The fallback sequence is empty, so RebuildMacroData would encode it as a
                        // block holding only the header byte.
                        var macroModel = new MacroModel
                        {
                            Name = @"Macro",
                            MacroActionSequence = macroActionSequence
                        };

                        CurrentInUsedMacroCount++;
                        MacrosMap.Add(pos.DeviceOffset, macroModel);

                        var macroAction = new MacroAction(macroManager, rkb, macroModel);

                        var button_action = new DeviceButtonAction(pos.DeviceOffset, macroAction, pos.KeyAction);
                        DeviceMatrix.Add(button_action);
                    }
                }
                else
                {
                    // Plain entries are matched by their exact two bytes against KeyMatrixMap;
                    // with no match, the default key value becomes the current action.
                    var keyAction = KeyboardActionTable.KeyMatrixMap.FirstOrDefault(x =>
                        x.Value.SequenceEqual(rkb)).Key;

                    var button_action = new DeviceButtonAction(pos.DeviceOffset, keyAction, pos.KeyAction);
                    DeviceMatrix.Add(button_action);
                }
            }
        }

        /// <summary>
        /// 获取按键矩阵
        /// </summary>
        public ISet<IDeviceButtonAction> GetKeyMatrix()
        {
            // Returns the live set, not a copy, so changes made through it affect this instance.
            return DeviceMatrix;
        }

        /// <summary>
        /// Finds the first non-null entry in from that equals scancode and returns the entry of to
        /// at the same index, or null when none matches.
        /// </summary>
        protected static byte[] ConvertFromTableToTable(byte[] scancode, List<byte[]> from, List<byte[]> to)
        {
            int index = from.FindIndex(m => m != null && m.SequenceEqual(scancode));
            if (index >= 0)
            {
                return to[index];
            }
            return null;
        }

        /// <summary>
        /// Modifier keys go through the aligned tables first; other codes use the general scancode
        /// table.
        /// </summary>
        protected byte[] ConvertToUSBScancode(byte[] ps2set1, int layout)
        {
            var result = ConvertFromTableToTable(ps2set1, KeyboardMacroPatch_PS2,
                KeyboardMacroPatch_USB_HID);
            if (result != null)
            {
                return result;
            }

            return Galbetor.Scancode.Table.Scancode.ConvertToUSBHID(ps2set1);
        }

        /// <summary>
        /// Reverse of ConvertToUSBScancode: modifier usages go through the aligned tables, then the
        /// general table.
        /// </summary>
        protected byte[] ConvertToPS2Set1(byte[] scancode_usb_hid, int layout)
        {
            var result = ConvertFromTableToTable(scancode_usb_hid, KeyboardMacroPatch_USB_HID,
                KeyboardMacroPatch_PS2);
            if (result != null)
            {
                return result;
            }

            return Galbetor.Scancode.Table.Scancode.ConvertToPS2Set1(scancode_usb_hid);
        }

        /// <summary>
        /// Ids follow MacrosMap's enumeration order starting at 1, so they need not match the ids
        /// read by the constructor.
        /// </summary>
        protected void RebuildMacroData()
        {
            Macros.Clear();
            byte current_macro_id = 0x01;
            int layout = KG837URJPExtra.GetKG837URJPKeyboardLayout(Device);

            foreach (var kp in MacrosMap)
            {
                // Slot k occupies Matrix bytes 2k and 2k+1: for device offset 10, byte 20 gets the
                // id and byte 21 gets 0x09, the marker the constructor tests.
                Matrix[kp.Key * 2 + 0] = current_macro_id;
                Matrix[kp.Key * 2 + 1] = 0x09;

                // Mirrors the parser: 4 header bytes with byte 1 set to 0x01, then 4-byte records;
                // since 4 + 63 * 4 = 256, at most 63 action-and-interval pairs fit.
                var macroData = new byte[256];
                macroData[0x01] = 0x01;
                // A null sequence still yields a header-only block, so ids stay consecutive.
                if (kp.Value.MacroActionSequence != null)
                {
                    int i = 0x04;

                    // Delays are written only after the first key or mouse action, so leading
                    // intervals are dropped and the first record starts with an action.
                    bool isMacroInit = false;
                    foreach (var macroAction in kp.Value.MacroActionSequence)
                    {
                        // Each action writes 2 bytes and each interval 2, so the 4-byte records
                        // the constructor reads line up only when actions and intervals alternate.
                        switch (macroAction)
                        {
                            case MacroReleaseKeyboardAction macroReleaseKeyboardAction:
                                {
                                    var scancode = ConvertToUSBScancode(macroReleaseKeyboardAction.Scancode, layout);

                                    macroData[i++] = 0x10;
                                    // Only the first byte of the USB code is stored, since a
                                    // record has one code byte.
                                    macroData[i++] = scancode.First();
                                    isMacroInit = true;
                                }
                                break;

                            case MacroPressKeyboardAction macroPressKeyboardAction:
                                {
                                    var scancode = ConvertToUSBScancode(macroPressKeyboardAction.Scancode, layout);

                                    macroData[i++] = 0x00;
                                    macroData[i++] = scancode.First();
                                    isMacroInit = true;
                                }
                                break;

                            case MacroPressMouseButtonAction macroPressMouseButtonAction:
                                macroData[i++] = 0x00;
                                // Mouse buttons use the device codes from MacroMouseButtonMap, the
                                // same map the constructor uses to recognise them.
                                macroData[i++] = KeyboardActionTable.MacroMouseButtonMap[macroPressMouseButtonAction.Scancode];
                                isMacroInit = true;
                                break;

                            case MacroReleaseMouseButtonAction macroReleaseMouseButtonAction:
                                macroData[i++] = 0x10;
                                macroData[i++] = KeyboardActionTable.MacroMouseButtonMap[macroReleaseMouseButtonAction.Scancode];
                                isMacroInit = true;
                                break;

                            case MacroMouseWheelUpAction _:
                                macroData[i++] = 0x00;
                                macroData[i++] = 0xF6;
                                isMacroInit = true;
                                break;

                            case MacroMouseWheelDownAction _:
                                macroData[i++] = 0x00;
                                macroData[i++] = 0xF7;
                                isMacroInit = true;
                                break;


                            case MacroIntervalAction macroIntervalAction:
                                if (isMacroInit)
                                {
                                    // Written as two big-endian bytes: 1230 becomes 123, stored as
                                    // 0x00 0x7B; quotients above 65535 keep only their low 16
                                    // bits.
                                    var interval = macroIntervalAction.Interval / 10;
                                    macroData[i++] = (byte)(interval >> 8);
                                    macroData[i++] = (byte)(interval);
                                }

                                break;
                        }
                    }
                }

                // Blocks are appended in id order, so the block for id n starts 256 * (n - 1)
                // bytes after Matrix in the packet.
                Macros.Add(macroData);
                Logger.Trace("set macro current_macro_id = {0}", current_macro_id);
                current_macro_id++;
            }
        }

        /// <summary>
        /// 设置按键
        /// </summary>
        internal int SetAction(IDeviceButtonAction current, IBareButtonAction f, byte[] defaultProfileData)
        {
            // 记录按键的偏移
            int offset = -1;
            // Only keyboard actions are applied; any other action returns -1 and changes nothing.
            if (f is KBBaseAction key)
            {
                // 获取按键的默认偏移
                offset = Galbetor.Module.KG837URJP.Protocol.Layout.Mutation.US86LayoutKeyboard.GetKeyMatrixRaw(current.DefaultAction);
                // The new action's two raw bytes, which are written into the slot found below.
                byte[] newScancode = KeyboardActionTable.GetKeyMatrixRaw(key);
                byte[] device_default_action_scancode = KeyboardActionTable.GetKeyMatrixRaw(current.DefaultAction);

                // The slot is found by searching defaultProfileData for the default action's
                // bytes, and that byte index is applied to Matrix, so both arrays share one
                // layout; if the pair is absent, nothing changes and -1 is returned.
                var foffset = GetKeyOffset(defaultProfileData, device_default_action_scancode[0], device_default_action_scancode[1]);
                if (foffset < 0) return -1;

                // 设置按键矩阵
                Matrix[foffset] = newScancode[0];
                Matrix[foffset + 1] = newScancode[1];

                // 0x4d is the layout offset of the default action; that key also owns the
                // following slot, which gets the same bytes.
                if (offset == 0x4d)
                { // 如果是老板键 需要双按
                    foffset += 2;
                    Matrix[foffset] = newScancode[0];
                    Matrix[foffset + 1] = newScancode[1];
                }

                // CurrentAction changes only after Matrix is patched, and before the packet is
                // sent.
                current.CurrentAction = f;

                WriteKeyMatrixPacket();
            }
            // Returns the layout offset, not the byte index in Matrix.
            return offset;
        }

        /// <summary>
        /// Works like SetAction for the Fn layer, but it uses US86LayoutFunction offsets, writes
        /// into the caller's Fn_Matrix and sends no packet.
        /// </summary>
        internal int SetAction_Fn(IDeviceButtonAction current, IBareButtonAction f, byte[] defaultProfileData, byte[] Fn_Matrix)
        {
            // 记录按键的偏移
            int offset = -1;
            if (f is KBBaseAction key)
            {
                // 获取按键的默认偏移
                offset = Galbetor.Module.KG837URJP.Protocol.Layout.Mutation.US86LayoutFunction.GetKeyMatrixRaw(current.DefaultAction);
                // Takes the default action's own Scancode instead of a table lookup; the cast
                // throws if the default action is not a KBBaseAction.
                byte[] device_default_action_scancode = ((KBBaseAction)current.DefaultAction).Scancode;

                var foffset = -1;
                // For layout offset 0x54, the second matching pair in the Fn section is used.
                if (offset == 0x54)
                {
                    foffset = GetKeyOffset_Fn_Two(defaultProfileData, device_default_action_scancode[0], device_default_action_scancode[1]);
                }
                else
                {
                    foffset = GetKeyOffset_Fn(defaultProfileData, device_default_action_scancode[0], device_default_action_scancode[1]);
                }
                if (foffset < 0) return -1;

                // 获取新的按键矩阵
                byte[] newScancode = new byte[]{0x00, 0x00};
                // Table bytes are preferred; when the key has no table entry, its own Scancode is
                // written.
                byte[] scancode  = KeyboardActionTable.GetKeyMatrixRaw(key);
                if(scancode != null){
                    newScancode = scancode;
                }else {
                    newScancode = key.Scancode; 
                }
                // 设置按键矩阵
                Fn_Matrix[foffset] = newScancode[0];
                Fn_Matrix[foffset + 1] = newScancode[1];

                if (offset == 0x4d)
                { // 如果是老板键 需要双按
                    foffset += 2;
                    Fn_Matrix[foffset] = newScancode[0];
                    Fn_Matrix[foffset + 1] = newScancode[1];
                }

                current.CurrentAction = f;
            }
            return offset;
        }
        /// <summary>
        /// The packet is Matrix followed by every block in Macros; a packet equal to the last one
        /// sent is dropped.
        /// </summary>
        protected void WriteKeyMatrixPacket()
        {
            List<byte> dataPacket = new List<byte>(Matrix);

            foreach (var macroData in Macros)
            {
                dataPacket.AddRange(macroData);
            }
            
            // The Base64 form is both the message payload and the key for skipping repeats.
            var base64 = Convert.ToBase64String(dataPacket.ToArray());
            
            // buffered_matrix_packet starts null, so the first call always sends.
            if (String.Compare(base64, buffered_matrix_packet) != 0)
            {
                buffered_matrix_packet = base64;
                var messageBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);
                // Posts the Base64 packet with MacrosMap.Count under the contract name
                // WriteKeyMatrixPacket on the MessageBus registered for this DevicePath.
                messageBus.SendMessage((buffered_matrix_packet, MacrosMap.Count), "WriteKeyMatrixPacket");
            }
            else
            {
                Logger.Trace("Ignore Write");
            }
        }

        /// <summary>
        /// The last packet sent from this instance, as Base64.
        /// </summary>
        private string buffered_matrix_packet = null;

        /// <summary>
        /// Keeps the 60 data bytes of each 64-byte chunk at the chunk's original position, leaving
        /// its last 4 bytes zero. A 128-byte input gives 134 bytes, with data at 0-59 and 64-123,
        /// zeros at 60-63 and 124-127, and the tail after them. A final partial chunk is not
        /// copied.
        /// </summary>
        public byte[] SetData(byte[] mBytes)
        {
            byte[] numPS2Set1ScancodeAndMacroArr = new byte[mBytes.Length + 6];
            int num = mBytes.Length / 64;
            for (int i = 0; i < num; i++)
            {
                Array.Copy(mBytes, 4 + i * 64, numPS2Set1ScancodeAndMacroArr, i * 64, 60);
            }

            // The tail's pairs are non-zero, so the constructor's loop reads them as entries
            // rather than skipping them as padding.
            byte[] array = { 0x07, 0x06, 0x06, 0x06, 0x08, 0x06 };
            array.CopyTo(numPS2Set1ScancodeAndMacroArr, numPS2Set1ScancodeAndMacroArr.Length - 6);
            return numPS2Set1ScancodeAndMacroArr;
        }

        /// <summary>
        /// 获取某个按键矩阵的偏移
        /// </summary>
        public int GetKeyOffset(byte[] mMatrix, byte keyData1, byte keyData2)
        {
            // Scans the first 160 pairs (bytes 0 to 319) and returns the byte index of the first
            // match; mMatrix needs 320 bytes unless a match comes earlier.
            int offset = 0x00;
            for (int i = 0; i < 160; i++)
            {
                if (mMatrix[offset] == keyData1 && mMatrix[offset + 1] == keyData2)
                {
                    return offset;
                }

                offset += 2;
            }
            return -1;

        }

        /// <summary>
        /// 获取某个按键矩阵的偏移
        /// </summary>
        public int GetKeyOffset_Fn(byte[] mMatrix, byte keyData1, byte keyData2)
        {
            // The Fn section starts at byte 1088, and the result is relative to it, so a match at
            // byte 1094 returns 6 and indexes Fn_Matrix directly; a full scan needs 1408 bytes.
            int offset = 1088 + 0;
            for (int i = 0; i < 160; i++)
            {
                if (mMatrix[offset] == keyData1 && mMatrix[offset + 1] == keyData2)
                {
                    return i * 2;
                }

                offset += 2;
            }

            return -1;
        }


        /// <summary>
        /// Uses the same scan as GetKeyOffset_Fn but returns the second match, or -1 when the pair
        /// occurs fewer than two times.
        /// </summary>
        public int GetKeyOffset_Fn_Two(byte[] mMatrix, byte keyData1, byte keyData2)
        {
            int offset = 1088 + 0;
            int cout = 0;
            for (int i = 0; i < 160; i++)
            {
                if (mMatrix[offset] == keyData1 && mMatrix[offset + 1] == keyData2)
                {
                    cout++;
                    if (cout == 2)
                    {
                        return i * 2;
                    }

                }
                offset += 2;
            }

            return -1;
        }
    }
}
