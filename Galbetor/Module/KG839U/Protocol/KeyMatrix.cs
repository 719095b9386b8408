/*
 * Translates the device's raw key matrix and macro memory into button-action objects, and writes
 * edits back to the device. The constructor unpacks the 64-byte chunks with SetData, reads one
 * two-byte entry per key, and decodes entries tagged 0x09 as macros from 256-byte blocks of the
 * macro buffer, filling DeviceMatrix and MacrosMap. SetAction patches Matrix in place and calls
 * WriteKeyMatrixPacket. That method appends the Macros blocks that RebuildMacroData builds from
 * MacrosMap, and sends the result on the device's MessageBus only when it differs from the last
 * packet sent. SetAction_Fn patches a Fn matrix passed in by the caller and sends nothing.
 */
using Galbetor.Database.Macro;
using Galbetor.Database.Macro.Interface;
using Galbetor.Service;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using Galbetor.Module.KG839U.Protocol.Layout.Mutation;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Galbetor.Module.KG839U.Protocol
{
    public class KeyMatrix : ReactiveObject
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Raw key matrix bytes as received, two bytes per key. SetAction and RebuildMacroData
        /// overwrite them in place, and WriteKeyMatrixPacket sends them as the head of the packet.
        /// </summary>
        public byte[] Matrix;
        /// <summary>
        /// 256-byte macro blocks in macro-id order, filled only by RebuildMacroData and appended
        /// after Matrix in each written packet.
        /// </summary>
        public List<byte[]> Macros;
        /// <summary>
        /// Maps a key's DeviceOffset to its macro. Enumeration order decides the macro ids
        /// RebuildMacroData assigns.
        /// </summary>
        public Dictionary<int, MacroModel> MacrosMap;
        public ISet<IDeviceButtonAction> DeviceMatrix;
        public readonly ISet<KeyPosition> DeviceDefaultActionMatrix;
        /// <summary>
        /// Counts the macro keys found while parsing, including those that fell back to an empty
        /// macro.
        /// </summary>
        public int CurrentInUsedMacroCount = 0;
        private readonly PrimitiveDevice Device;

        /// <summary>
        /// Index-aligned with KeyboardMacroPatch_PS2: entry i here corresponds to entry i there.
        /// ConvertFromTableToTable relies on the two lists having the same length and order.
        /// </summary>
        private static readonly List<byte[]> KeyboardMacroPatch_USB_HID = new List<byte[]>() {
            new byte[] {0xE1 },
            new byte[] {0xE4 },
            new byte[] {0xE0 },
            new byte[] {0xE3 },
            new byte[] {0xE6 },
            new byte[] {0xE7} ,
            new byte[] {0xE2 },
            new byte[] {0xE5 }
        };

        /// <summary>
        /// Entries are one or two bytes long, so they are matched by whole-sequence equality rather
        /// than by first byte.
        /// </summary>
        private static readonly List<byte[]> KeyboardMacroPatch_PS2 = new List<byte[]>() {
            new byte[] {0x2A },
            new byte[] {0x36 },
            new byte[] {0x1D },
            new byte[] {0xE0, 0x1D },
            new byte[] {0xE0, 0x5B },
            new byte[] {0xE0, 0x5C} ,
            new byte[] {0x38 },
            new byte[] {0xE0, 0x38 }
        };

        /// <summary>
        /// Matches on the default action, not on the offset, and returns null when no position has
        /// that default.
        /// </summary>
        protected KeyPosition FindPosition(IDeviceButtonAction da)
        {
            return DeviceDefaultActionMatrix.FirstOrDefault(x => x.KeyAction.Equals(da.DefaultAction));
        }

        public KeyMatrix(PrimitiveDevice device, MacroManager macroManager, byte[] matrix, byte[] macros, ISet<KeyPosition> device_action_matrix)
        {
            Matrix = matrix;
            MacrosMap = new Dictionary<int, MacroModel>();
            Macros = new List<byte[]>();


            Device = device;
            var messageBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);

            DeviceMatrix = new HashSet<IDeviceButtonAction>();
            DeviceDefaultActionMatrix = device_action_matrix;

            // SetData leaves four zero bytes at the end of each 64-byte chunk; those read as 00 00
            // entries and are skipped below.
            using (var stream = new MemoryStream(SetData(matrix)))
            using (var reader = new BinaryReader(stream))
            {
                int layout = KG839UExtra.GetKG839UKeyboardLayout(Device);
                
                var MouseButtonScancodes = new HashSet<byte>(KeyboardActionTable.MacroMouseButtonMap.Values);
                // Counts the 89 key entries. The two skip branches below decrement i so that
                // filler entries do not use up a key index.
                for (var i = 0; i < 89; i++)
                {
                    byte[] rkb = reader.ReadBytes(2);

                    if (rkb[0] == 0x00 && rkb[1] == 0x00)
                    {
                        // The --i inside the log call is the decrement that keeps i from advancing
                        // for this empty entry.
                        Logger.Trace("Ignore device offset empty {0}", --i);
                        continue;
                    }

                    if (rkb[0] == 0xFF && rkb[1] == 0xFF)
                    {
                        i--;
                        continue;
                    }

                    // Entries whose index has no known position are consumed but produce no
                    // action.
                    var position = DeviceDefaultActionMatrix.FirstOrDefault(x => x.DeviceOffset == i);

                    if (position == null)
                    {
                        Logger.Trace("Ignore device offset {0}", i);
                        continue;
                    }

                    // A 0x09 second byte marks a macro key; the first byte is its 1-based macro
                    // id. For example, id 3 starts at (3 - 1) * 256 = 512 in the macro buffer.
                    if (rkb[1] == 0x09)
                    {
                        int current_macro_start_addr = ((rkb[0] - 1) * 256);
                        List<IMacroAction> current_node = new List<IMacroAction>();
                        try
                        {
                            // Records are four bytes and start 4 bytes into the block: a flag
                            // (0x00 press, 0x10 release), a code, and a big-endian interval. A
                            // zero code ends the macro.
                            for (int m = current_macro_start_addr + 4; m < current_macro_start_addr + 4 + 256; m += 4)
                            {
                                if (macros[m + 1] == 0x00)
                                {
                                    break;
                                }

                                // Codes found among the mouse-button map values are decoded as
                                // mouse actions. Any other code is treated as a USB HID keyboard
                                // code.
                                if (MouseButtonScancodes.Contains(macros[m + 1]))
                                {
                                    if (macros[m] == 0x10)
                                    {
                                        // Release records cover only buttons. The wheel codes 0xF6
                                        // and 0xF7 produce an action only with the press flag. An
                                        // unmatched code adds nothing, but its interval is still
                                        // added.
                                        switch (macros[m + 1])
                                        {
                                            case 0xF0:
                                                current_node.Add(new MacroReleaseMouseButtonAction() { Scancode = MouseButton.Left });
                                                break;
                                            case 0xF1:
                                                current_node.Add(new MacroReleaseMouseButtonAction() { Scancode = MouseButton.Right });
                                                break;
                                            case 0xF2:
                                                current_node.Add(new MacroReleaseMouseButtonAction() { Scancode = MouseButton.Middle });
                                                break;
                                            case 0xF4:
                                                current_node.Add(new MacroReleaseMouseButtonAction() { Scancode = MouseButton.XButton2 });
                                                break;
                                            case 0xF5:
                                                current_node.Add(new MacroReleaseMouseButtonAction() { Scancode = MouseButton.XButton1 });
                                                break;
                                        }
                                    }
                                    else if (macros[m] == 0x00)
                                    {
                                        switch (macros[m + 1])
                                        {
                                            case 0xF0:
                                                current_node.Add(new MacroPressMouseButtonAction() { Scancode = MouseButton.Left });
                                                break;
                                            case 0xF1:
                                                current_node.Add(new MacroPressMouseButtonAction() { Scancode = MouseButton.Right });
                                                break;
                                            case 0xF2:
                                                current_node.Add(new MacroPressMouseButtonAction() { Scancode = MouseButton.Middle });
                                                break;
                                            case 0xF4:
                                                current_node.Add(new MacroPressMouseButtonAction() { Scancode = MouseButton.XButton2 });
                                                break;
                                            case 0xF5:
                                                current_node.Add(new MacroPressMouseButtonAction() { Scancode = MouseButton.XButton1 });
                                                break;
                                            case 0xF6:
                                                current_node.Add(new MacroMouseWheelUpAction());
                                                break;
                                            case 0xF7:
                                                current_node.Add(new MacroMouseWheelDownAction());
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    // The keyboard code is stored as PS/2 set 1 in the model, so
                                    // it is converted here. RebuildMacroData converts it back.
                                    byte[] scancode = ConvertToPS2Set1(new byte[] { macros[m + 1] }, layout);
                                    if (macros[m] == 0x10)
                                    {
                                        current_node.Add(new MacroReleaseKeyboardAction() { Scancode = scancode });
                                    }
                                    else if (macros[m] == 0x00)
                                    {
                                        current_node.Add(new MacroPressKeyboardAction() { Scancode = scancode });
                                    }
                                }

                                // The interval is stored in units of 10. For example, bytes 0x01
                                // 0x2C give 300 * 10 = 3000. An interval action follows every
                                // record, including records whose flag or code produced no action.
                                uint interval = ((uint)macros[m + 2] << 8 | macros[m + 3]) * 10;
                                current_node.Add(new MacroIntervalAction() { Interval = interval });
                            }

                            // Resolves the decoded sequence to a MacroModel through the macro
                            // manager, so the key refers to that model rather than to the raw
                            // sequence.
                            MacroModel macro_node = macroManager.FindByMacroActionSequence(current_node);
                            CurrentInUsedMacroCount++;
                            MacrosMap.Add(position.DeviceOffset, macro_node);
                            MacroAction macroAction = new MacroAction(macroManager, rkb, macro_node, null);
                            Logger.Trace("macon {0} at {1}", macro_node.Name, position.Offset);
                            DeviceButtonAction action1 = new DeviceButtonAction(position.DeviceOffset, macroAction, position.KeyAction);
                            DeviceMatrix.Add(action1);
                        }
                        catch (Exception)
                        {
                            List<IMacroAction> current_node2 = new List<IMacroAction>();
                            MacroModel macro_node2 = new MacroModel() { Name = "Macro", MacroActionSequence = current_node2 };
                            CurrentInUsedMacroCount++;
                            MacrosMap.Add(position.DeviceOffset, macro_node2);
                            MacroAction macroAction = new MacroAction(macroManager, rkb, macro_node2, null);
                            DeviceButtonAction action1 = new DeviceButtonAction(position.DeviceOffset, macroAction, position.KeyAction);
                            DeviceMatrix.Add(action1);
                        }
                    }
                    else
                    {
                        // Ordinary keys are resolved by reverse lookup of the two raw bytes. If
                        // nothing matches, kvp.Key is the default value.
                        var kvp = KeyboardActionTable.KeyMatrixMap.FirstOrDefault(x => x.Value.SequenceEqual(rkb));
                        var key = kvp.Key;
                        DeviceButtonAction action1 = new DeviceButtonAction(position.DeviceOffset, kvp.Key, position.KeyAction);
                        DeviceMatrix.Add(action1);
                    }
                }
            }
        }

        public ISet<IDeviceButtonAction> GetKeyMatrix()
        {
            return DeviceMatrix;
        }

        /// <summary>
        /// Finds the scancode's index in one list and returns the entry at the same index in the
        /// other. Returns null when the scancode is absent, and the callers then fall back to the
        /// general converter.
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
        /// Checks the eight patch entries first, then falls back to Scancode.Table.Scancode for all
        /// other keys.
        /// </summary>
        protected byte[] ConvertToUSBScancode(byte[] ps2set1, int layout)
        {
            byte[] result = ConvertFromTableToTable(ps2set1, KeyboardMacroPatch_PS2, KeyboardMacroPatch_USB_HID);
            if (result != null)
            {
                return result;
            }

            return Scancode.Table.Scancode.ConvertToUSBHID(ps2set1);
        }

        protected byte[] ConvertToPS2Set1(byte[] scancode_usb_hid, int layout)
        {
            byte[] result = ConvertFromTableToTable(scancode_usb_hid, KeyboardMacroPatch_USB_HID, KeyboardMacroPatch_PS2);
            if (result != null)
            {
                return result;
            }

            return Scancode.Table.Scancode.ConvertToPS2Set1(scancode_usb_hid);
        }

        /// <summary>
        /// Rebuilds Macros from MacrosMap and writes each macro's reference into Matrix as (id,
        /// 0x09), the same tag the constructor decodes. Ids start at 1 in dictionary order, so the
        /// first entry gets id 1 and the second gets id 2.
        /// </summary>
        protected void RebuildMacroData()
        {
            Macros.Clear();

            byte current_macro_id = 0x01;
            int layout = KG839UExtra.GetKG839UKeyboardLayout(Device);
            
            foreach (var macro in MacrosMap)
            {
                // The two-byte entry for key offset k is written at bytes 2k and 2k+1.
                Matrix[(macro.Key * 2)] = current_macro_id;
                Matrix[(macro.Key * 2) + 1] = 0x09;

                byte[] current_macro_data = new byte[256];
                // Byte 1 of each block is set to 0x01, and records are written from byte 4,
                // matching the offset the constructor reads from.
                current_macro_data[1] = 0x01;

                if (macro.Value.MacroActionSequence != null)
                {
                    int j = 4;
                    bool dirty = false;
                    foreach (var macroAction in macro.Value.MacroActionSequence)
                    {
                        if (macroAction is MacroReleaseKeyboardAction mkra)
                        {
                            // Only the first byte of the converted scancode is stored, because
                            // each record has room for a single code byte.
                            byte[] scancode = ConvertToUSBScancode(mkra.Scancode, layout);
                            current_macro_data[j] = 0x10;
                            j++;
                            current_macro_data[j] = scancode.First();
                            j++;
                            dirty = true;
                        }
                        else if (macroAction is MacroPressKeyboardAction mpra)
                        {
                            byte[] scancode = ConvertToUSBScancode(mpra.Scancode, layout);
                            current_macro_data[j] = 0x00;
                            j++;
                            current_macro_data[j] = scancode.First();
                            j++;
                            dirty = true;
                        }
                        else if (macroAction is MacroPressMouseButtonAction mpma)
                        {
                            current_macro_data[j] = 0x00;
                            j++;
                            // Uses the same map the constructor uses to recognise mouse codes, so
                            // a button written here decodes as a mouse action again.
                            current_macro_data[j] = KeyboardActionTable.MacroMouseButtonMap[mpma.Scancode];
                            j++;
                            dirty = true;
                        }
                        else if (macroAction is MacroReleaseMouseButtonAction mrma)
                        {
                            current_macro_data[j] = 0x10;
                            j++;
                            current_macro_data[j] = KeyboardActionTable.MacroMouseButtonMap[mrma.Scancode];
                            j++;
                            dirty = true;
                        }
                        else if (macroAction is MacroMouseWheelUpAction mwua)
                        {
                            current_macro_data[j] = 0x00;
                            j++;
                            current_macro_data[j] = 0xF6;
                            j++;
                            dirty = true;

                        }
                        else if (macroAction is MacroMouseWheelDownAction mwda)
                        {
                            current_macro_data[j] = 0x00;
                            j++;
                            current_macro_data[j] = 0xF7;
                            j++;
                            dirty = true;
                        }
                        else if (macroAction is MacroIntervalAction mia)
                        {
                            // dirty is never reset. Intervals are skipped only until the first key
                            // or mouse action is written, so an interval at the head of a sequence
                            // is dropped.
                            if (dirty)
                            {
                                // The interval is written in units of 10 ms, big-endian, as the
                                // reverse of the constructor's decode. For example, 3000 becomes
                                // 300, written as 0x01 0x2C. Remainders under 10 are truncated.
                                uint bbbb = mia.Interval / 10;
                                current_macro_data[j] = (byte)(bbbb >> 8);
                                j++;
                                current_macro_data[j] = (byte)bbbb;
                                j++;
                            }
                        }
                    }
                }

                Macros.Add(current_macro_data);
                Logger.Trace("set macro current_macro_id = {0}", current_macro_id);
                current_macro_id += 1;
            }

        }
        /// <summary>
        /// Handles keyboard actions only; any other action leaves Matrix untouched and returns -1.
        /// The key's slot is found by searching defaultProfileData for the default action's raw
        /// pair. The new action's pair is then written at that byte position, and the packet is
        /// sent.
        /// </summary>
        internal int SetAction(IDeviceButtonAction current, IBareButtonAction f, byte[] defaultProfileData)
        {
            int keyOffset = -1;
           
            if (f is KBBaseAction keyboardAction)
            {
                keyOffset = US86LayoutKeyboard.GetKeyMatrixRaw(current.DefaultAction);

                byte[] recordPosition = KeyboardActionTable.GetKeyMatrixRaw(current.DefaultAction);
                int key_byte_position = GetKeyOffset(defaultProfileData, recordPosition[0], recordPosition[1]);

                
                byte[] offset = KeyboardActionTable.GetKeyMatrixRaw(keyboardAction);
                
                Matrix[key_byte_position] = offset[0];
                Matrix[key_byte_position + 1] = offset[1];

                // For key offset 77, the same pair is written to the following two-byte slot as
                // well.
                if (keyOffset == 77)
                {
                    key_byte_position += 2;
                    Matrix[key_byte_position] = offset[0];
                    Matrix[key_byte_position + 1] = offset[1];
                }

                current.CurrentAction = f;
                WriteKeyMatrixPacket();
            }
            return keyOffset;
        }

        /// <summary>
        /// Like SetAction, but writes into Fn_Matrix at a position relative to byte 1088 of
        /// defaultProfileData. It sends no packet. It returns -1 when the action is not a keyboard
        /// action or its pair is not found.
        /// </summary>
        internal int SetAction_Fn(IDeviceButtonAction current, IBareButtonAction f, byte[] defaultProfileData, byte[] Fn_Matrix)
        {
            int keyOffset = -1;
            
            if (f is KBBaseAction keyboardAction)
            {
                keyOffset = US86LayoutFunction.GetKeyMatrixRaw(current.DefaultAction);
                byte[] recordPosition = ((KBBaseAction)current.DefaultAction).Scancode;
                int key_byte_position = -1;
                // For key offset 84, the second occurrence of the pair is used instead of the
                // first.
                if (keyOffset == 84)
                {
                    key_byte_position = GetKeyOffset_Fn_Two(defaultProfileData, recordPosition[0], recordPosition[1]);
                }
                else
                {
                    key_byte_position = GetKeyOffset_Fn(defaultProfileData, recordPosition[0], recordPosition[1]);
                }
                
                if (key_byte_position < 0)
                {
                    return -1;
                }

                byte[] offset = new byte[2];
                // Uses the table's raw pair when the action has one; otherwise it falls back to
                // the action's own scancode bytes.
                var cUSMatrix = KeyboardActionTable.GetKeyMatrixRaw(keyboardAction);
                if (cUSMatrix != null)
                {
                    offset = cUSMatrix;
                } else { 
                    offset = keyboardAction.Scancode;
                }
                
                Fn_Matrix[key_byte_position] = offset[0];
                Fn_Matrix[key_byte_position + 1] = offset[1];

                if (keyOffset == 77)
                {
                    key_byte_position += 2;
                    Fn_Matrix[key_byte_position] = offset[0];
                    Fn_Matrix[key_byte_position + 1] = offset[1];
                }

                current.CurrentAction = f;
            }

            return keyOffset;
        }

        /// <summary>
        /// Builds the packet as Matrix followed by every macro block, then compares it as Base64
        /// with the last packet sent. Unchanged packets are not resent. The first call always
        /// sends, because the buffer starts as null.
        /// </summary>
        protected void WriteKeyMatrixPacket()
        {
            List<byte> matrixPacketBytes = new List<byte>(Matrix);

            foreach (byte[] rawMacro in Macros)
            {
                matrixPacketBytes.AddRange(rawMacro);
            }

            string macro_packet = Convert.ToBase64String(matrixPacketBytes.ToArray());

            if (string.Compare(macro_packet, buffered_matrix_packet) != 0)
            {
                buffered_matrix_packet = macro_packet;
                // The message carries the Base64 packet together with the macro count, on the bus
                // registered for this device path.
                Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((buffered_matrix_packet, this.MacrosMap.Count), "WriteKeyMatrixPacket");
            } else {
                Logger.Trace("Ignore Write");
            }
        }

        string buffered_matrix_packet = null;

        /// <summary>
        /// For each full 64-byte chunk, the first 4 bytes are dropped and bytes 4–63 are moved to
        /// the start of that chunk, leaving 4 zero bytes at its end. Six fixed bytes are appended
        /// at the end of the result. For example, 128 bytes in gives 134 out: 4–63 to 0–59, 68–127
        /// to 64–123, and zeros at 60–63 and 124–127. A partial final chunk is left as zeros.
        /// </summary>
        public byte[] SetData(byte[] mBytes)
        {
            byte[] bArr = new byte[mBytes.Length + 6];
            int length = mBytes.Length / 64;
            for (int i10 = 0; i10 < length; i10++)
            {
                Array.Copy(mBytes, 4 + (i10 * 64), bArr, i10 * 64, 60);
            }

            byte[] copyright = { 0x07, 0x06, 0x06, 0x06, 0x08, 0x06 };
            copyright.CopyTo (bArr, bArr.Length - 6);

            return bArr;
        }

        /// <summary>
        /// Scans 160 two-byte pairs from byte 0 and returns the absolute byte position of the first
        /// match, or -1. For example, a match in the third pair returns 4.
        /// </summary>
        public int GetKeyOffset(byte[] mMatrix, byte keyData1, byte keyData2)
        {
            int position = 0;
            for (int i10 = 0; i10 < 160; i10++)
            {
                if (mMatrix[position] == keyData1 && mMatrix[position + 1] == keyData2)
                {
                    return position;
                }
                position += 2;
            }
            return -1;
        }

        /// <summary>
        /// Scans 160 pairs starting at byte 1088, but returns the position relative to 1088. A
        /// match at byte 1098 therefore returns 10.
        /// </summary>
        public int GetKeyOffset_Fn(byte[] mMatrix, byte keyData1, byte keyData2)
        {
            int position = 1088;
            for (int i10 = 0; i10 < 160; i10++)
            {
                if (mMatrix[position] == keyData1 && mMatrix[position + 1] == keyData2)
                {
                    return i10 * 2;
                }
                position += 2;
            }
            return -1;
        }


        /// <summary>
        /// Same scan as GetKeyOffset_Fn, but returns the relative position of the second matching
        /// pair, or -1 when there are fewer than two matches.
        /// </summary>
        public int GetKeyOffset_Fn_Two(byte[] mMatrix, byte keyData1, byte keyData2)
        {
            int position = 1088;
            int count = 0;
            for (int i10 = 0; i10 < 160; i10++)
            {
                if (mMatrix[position] == keyData1 && mMatrix[position + 1] == keyData2)
                {
                    count++;
                    if (count == 2)
                    {
                        return i10 * 2;
                    }
                }
                position += 2;
            }
            return -1;
        }
    }
}
