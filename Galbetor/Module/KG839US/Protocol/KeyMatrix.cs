/*
 * Converts between a keyboard's raw key-matrix and macro bytes and the application's button-action
 * objects. The constructor unpacks the device matrix with SetData and reads it two bytes per key,
 * turning each entry into a DeviceButtonAction. Macro keys are decoded from a 256-byte block per
 * macro into press, release, mouse and interval actions, then matched against the MacroManager.
 * Changes go the other way: SetAction patches Matrix and calls WriteKeyMatrixPacket, which joins
 * Matrix with the blocks built by RebuildMacroData and sends the result on the device's MessageBus
 * only when it differs from the last packet sent. SetAction_Fn patches a caller-supplied Fn matrix
 * and sends nothing. Macro keyboard codes are USB HID on the device and PS/2 set 1 in memory,
 * converted through a small index-paired table first and the general scancode table otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Input;
using System.IO;
using NLog;
using System.Runtime.InteropServices;
using Galbetor.Database.Macro;
using Galbetor.Database.Macro.Interface;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using System.Reactive.Subjects;
using System.Runtime.Remoting.Messaging;
using System.Reactive.Linq;
using Galbetor.Module.KG839US.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.Module.KG839US.Protocol.Layout;
using Galbetor.UI.Macro;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyAction.Keyboard;
using Newtonsoft.Json;
using ReactiveUI;
using Splat;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;

namespace Galbetor.Module.KG839US.Protocol
{
    public class KeyMatrix : ReactiveObject
    {

        private static readonly Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raw key-matrix bytes as passed to the constructor; SetAction and RebuildMacroData write
        /// into it in place, and WriteKeyMatrixPacket sends it as the head of every packet.
        /// </summary>
        public byte[] Matrix;

        /// <summary>
        /// One 256-byte block per macro, in the order RebuildMacroData assigns macro ids; the
        /// constructor leaves it empty, so the packet carries no macro data until RebuildMacroData
        /// runs.
        /// </summary>
        public List<byte[]> Macros;

        /// <summary>
        /// Macro per key, keyed by the key's DeviceOffset; its enumeration order decides the macro
        /// ids RebuildMacroData hands out, and its count is sent with each packet.
        /// </summary>
        public Dictionary<int, MacroModel> MacrosMap;

        /// <summary>
        /// Button actions built by the constructor, one per matrix entry that has a known position.
        /// </summary>
        public ISet<IDeviceButtonAction> DeviceMatrix;

        /// <summary>
        /// Known key positions; the constructor looks them up by DeviceOffset and FindPosition by
        /// KeyAction.
        /// </summary>
        public readonly ISet<KeyPosition> DeviceDefaultActionMatrix;

        /// <summary>
        /// Counts the macro keys found while the constructor parses the matrix, including those
        /// that fell back to an empty macro.
        /// </summary>
        public int CurrentInUsedMacroCount = 0;

        private PrimitiveDevice Device;

        /// <summary>
        /// Index-paired with KeyboardMacroPatch_PS2: entry i of one list stands for entry i of the
        /// other, so 0xE3 here pairs with the two-byte 0xE0, 0x1D there.
        /// </summary>
        private static readonly List<byte[]> KeyboardMacroPatch_USB_HID = new List<byte[]>
        {
            new byte[] { 0xE1 },
            new byte[] { 0xE4 },
            new byte[] { 0xE0 },
            new byte[] { 0xE3 },
            new byte[] { 0xE6 },
            new byte[] { 0xE7 },
            new byte[] { 0xE2 },
            new byte[] { 0xE5 }
        };

        private static readonly List<byte[]> KeyboardMacroPatch_PS2 = new List<byte[]>
        {
            new byte[] { 0x2A },
            new byte[] { 0x36 },
            new byte[] { 0x1D },
            new byte[] { 0xE0, 0x1D },
            new byte[] { 0xE0, 0x5B },
            new byte[] { 0xE0, 0x5C },
            new byte[] { 0x38 },
            new byte[] { 0xE0, 0x38 }
        };

        /// <summary>
        /// Base64 of the last packet sent; starts null so the first WriteKeyMatrixPacket call
        /// always sends.
        /// </summary>
        private string buffered_matrix_packet = null;

        /// <summary>
        /// Returns the first position whose KeyAction equals the button's DefaultAction, or null
        /// when none matches.
        /// </summary>
        protected KeyPosition FindPosition(IDeviceButtonAction da)
        {
            return DeviceDefaultActionMatrix.FirstOrDefault(x => x.KeyAction.Equals(da.DefaultAction));
        }



        /// <summary>
        /// Reads 87 key entries from the unpacked matrix; macros supplies the macro blocks that
        /// macro entries point into, and device_action_matrix maps entry indexes to positions.
        /// </summary>
        public KeyMatrix(PrimitiveDevice device, MacroManager macroManager, byte[] matrix, byte[] macros, ISet<KeyPosition> device_action_matrix)
        {
            Matrix = matrix;
            MacrosMap = new Dictionary<int, MacroModel>();
            Macros = new List<byte[]>();

            Device = device;
            Locator.Current.GetService<MessageBus>(Device.DevicePath);

            DeviceMatrix = new HashSet<IDeviceButtonAction>();
            DeviceDefaultActionMatrix = device_action_matrix;

            // SetData drops the 4-byte header of each 64-byte chunk, so the zero bytes left at the
            // end of each chunk show up below as 0x00 0x00 entries.
            BinaryReader tr = new BinaryReader(new MemoryStream(SetData(matrix)));
            int kb_layout = KG839USExtra.GetKG839USKeyboardLayout(Device);

            HashSet<byte> scancode_mapper = new HashSet<byte>(KeyboardActionTable.MacroMouseButtonMap.Values);

            // i counts only real entries: empty and 0xFF 0xFF pairs step i back, so the loop runs
            // until 87 real entries have been read.
            for (int i = 0; i < 87; i++)
            {
                var raw_key_button = tr.ReadBytes(2);


                if (raw_key_button[0] == 0x00 && raw_key_button[1] == 0x00)
                {
                    // The --i inside the log arguments is what skips the empty entry; it runs
                    // whether or not tracing is on.
                    Logger.Trace("Ignore device offset empty {0}", --i);
                }
                else if (raw_key_button[0] == 0xFF && raw_key_button[1] == 0xFF)
                    i--;
                else
                {
                    // Entries without a matching position still use up an index and are skipped.
                    var position = DeviceDefaultActionMatrix.FirstOrDefault(x => x.DeviceOffset == i);

                    if (position == null)
                    {
                        Logger.Trace("Ignore device offset {0}", i);
                        continue;
                    }

                    // Macro entries hold a 1-based macro id in the first byte and 0x09 in the
                    // second.
                    if (raw_key_button[1] == 0x09)              //Macro button
                    {
                        // Each macro takes 256 bytes, so id 3 starts at byte 512.
                        int macro_offset = (raw_key_button[0] - 1) * 256;
                        List<IMacroAction> raw_actions = new List<IMacroAction>();
                        try
                        {

                            // Steps start after a 4-byte header and are 4 bytes each: flag (0x00
                            // press, 0x10 release), code, and a two-byte big-endian delay; at most
                            // 63 steps fit in the block.
                            for (int offset = macro_offset + 4; offset < macro_offset + 4 + 256; offset += 4)
                            {
                                // A zero code ends the macro.
                                if (macros[offset + 1] == 0x00)
                                    break;

                                // Codes found among the mouse map's values are handled as mouse
                                // actions; any other code is a USB HID keyboard code.
                                if (!scancode_mapper.Contains(macros[offset + 1]))
                                {
                                    byte[] convert_scancode = ConvertToPS2Set1(new byte[] { macros[offset + 1] }, kb_layout);
                                    if (macros[offset] == 0x10)
                                    {
                                        raw_actions.Add(new MacroReleaseKeyboardAction()
                                        {
                                            Scancode = convert_scancode,
                                        });
                                    }
                                    else if (macros[offset] == 0x00)
                                    {
                                        raw_actions.Add(new MacroPressKeyboardAction()
                                        {
                                            Scancode = convert_scancode,
                                        });
                                    }
                                }
                                else
                                {
                                    // Flag and code pairs matched by no case add no action, but
                                    // the step's interval below is still added.
                                    if (macros[offset] == 0x10)
                                    {
                                        switch (macros[offset + 1])
                                        {
                                            case 0xF0:
                                                raw_actions.Add(new MacroReleaseMouseButtonAction() { Scancode = MouseButton.Left });
                                                break;
                                            case 0xF1:
                                                raw_actions.Add(new MacroReleaseMouseButtonAction() { Scancode = MouseButton.Right });
                                                break;
                                            case 0xF2:
                                                raw_actions.Add(new MacroReleaseMouseButtonAction() { Scancode = MouseButton.Middle });
                                                break;
                                            case 0xF4:
                                                raw_actions.Add(new MacroReleaseMouseButtonAction() { Scancode = MouseButton.XButton2 });
                                                break;
                                            case 0xF5:
                                                raw_actions.Add(new MacroReleaseMouseButtonAction() { Scancode = MouseButton.XButton1 });
                                                break;
                                        }
                                    }

                                    if (macros[offset] == 0x00)
                                    {
                                        switch (macros[offset + 1])
                                        {
                                            case 0xF0:
                                                raw_actions.Add(new MacroPressMouseButtonAction() { Scancode = MouseButton.Left });
                                                break;
                                            case 0xF1:
                                                raw_actions.Add(new MacroPressMouseButtonAction() { Scancode = MouseButton.Right });
                                                break;
                                            case 0xF2:
                                                raw_actions.Add(new MacroPressMouseButtonAction() { Scancode = MouseButton.Middle });
                                                break;
                                            case 0xF4:
                                                raw_actions.Add(new MacroPressMouseButtonAction() { Scancode = MouseButton.XButton2 });
                                                break;
                                            case 0xF5:
                                                raw_actions.Add(new MacroPressMouseButtonAction() { Scancode = MouseButton.XButton1 });
                                                break;
                                            case 0xF6:
                                                raw_actions.Add(new MacroMouseWheelUpAction());
                                                break;
                                            case 0xF7:
                                                raw_actions.Add(new MacroMouseWheelDownAction());
                                                break;

                                        }
                                    }
                                }

                                // The delay is stored in units of 10 ms: bytes 0x01, 0x2C give 300
                                // × 10 = 3000 ms.
                                var sleep_ms = ((uint)macros[offset + 2] << 8 | (uint)macros[offset + 3]) * 10;
                                raw_actions.Add(new MacroIntervalAction() { Interval = sleep_ms });
                            }

                            // The decoded sequence, which alternates action and interval, is
                            // matched against the macros the manager already knows.
                            var macro_model = macroManager.FindByMacroActionSequence(raw_actions);

                            CurrentInUsedMacroCount++;
                            MacrosMap.Add(position.DeviceOffset, macro_model);

                            MacroAction ma = new MacroAction(macroManager, raw_key_button, macro_model);
                            Logger.Trace("macon {0} at {1}", macro_model.Name, position.Offset);
                            DeviceButtonAction device_key_button = new DeviceButtonAction(position.DeviceOffset, ma, position.KeyAction);
                            this.DeviceMatrix.Add(device_key_button);
                        }
                        catch (Exception e) //Load a empty macro
                        {
                            // Any exception while decoding or matching leaves the key with an
                            // empty macro named "Macro" instead of failing the whole load.
                            var actions = new List<IMacroAction>();
                            var empty_macro_model = new MacroModel { Name = $"Macro", MacroActionSequence = actions };

                            CurrentInUsedMacroCount++;
                            MacrosMap.Add(position.DeviceOffset, empty_macro_model);
                            MacroAction ma = new MacroAction(macroManager, raw_key_button, empty_macro_model);

                            DeviceButtonAction device_key_button = new DeviceButtonAction(position.DeviceOffset, ma, position.KeyAction);
                            this.DeviceMatrix.Add(device_key_button);
                        }
                    }
                    else
                    {
                        // Non-macro entries are matched by their two bytes against KeyMatrixMap;
                        // with no match, action.Key is the key type's default value.
                        var action = KeyboardActionTable.KeyMatrixMap.FirstOrDefault(x => x.Value.SequenceEqual(raw_key_button));
                        var _ = action.Key;

                        DeviceButtonAction device_key_button = new DeviceButtonAction(position.DeviceOffset, action.Key, position.KeyAction);

                        this.DeviceMatrix.Add(device_key_button);

                    }
                }
            }



        }

        /// <summary>
        /// Returns the live set, so changes made through it affect this matrix.
        /// </summary>
        public ISet<IDeviceButtonAction> GetKeyMatrix()
        {
            return DeviceMatrix;
        }


        /// <summary>
        /// Finds scancode in from and returns the entry at the same index in to, or null when it is
        /// absent.
        /// </summary>
        protected static byte[] ConvertFromTableToTable(byte[] scancode, List<byte[]> from, List<byte[]> to)
        {
            int i = from.FindIndex(m => m != null && m.SequenceEqual(scancode));

            if (i >= 0)
                return to[i];
            return null;
        }

        /// <summary>
        /// Tries the patch table first and falls back to the general PS/2 set 1 to USB HID table.
        /// </summary>
        protected byte[] ConvertToUSBScancode(byte[] ps2set1, int layout)
        {
            var convert = ConvertFromTableToTable(ps2set1, KeyboardMacroPatch_PS2, KeyboardMacroPatch_USB_HID);

            if (convert != null)
                return convert;


            return Galbetor.Scancode.Table.Scancode.ConvertToUSBHID(ps2set1);
        }

        /// <summary>
        /// Reverse of ConvertToUSBScancode: patch table first, then the general USB HID to PS/2 set
        /// 1 table.
        /// </summary>
        protected byte[] ConvertToPS2Set1(byte[] scancode_usb_hid, int layout)
        {
            var convert = ConvertFromTableToTable(scancode_usb_hid, KeyboardMacroPatch_USB_HID, KeyboardMacroPatch_PS2);

            if (convert != null)
                return convert;

            return Galbetor.Scancode.Table.Scancode.ConvertToPS2Set1(scancode_usb_hid);
        }

        /// <summary>
        /// Rebuilds Macros from MacrosMap and points each macro key's matrix entry at its block,
        /// using the same layout the constructor reads.
        /// </summary>
        protected void RebuildMacroData()
        {
            Macros.Clear();

            // Ids start at 1 because the constructor reads id - 1 as the block index.
            byte current_macro_id = 0x01;
            int kb_layout = KG839USExtra.GetKG839USKeyboardLayout(Device);

            foreach (var macro in MacrosMap)
            {
                // Each key entry takes two bytes, so the key at DeviceOffset 5 gets bytes 10 and
                // 11.
                Matrix[macro.Key * 2] = current_macro_id;
                Matrix[macro.Key * 2 + 1] = 0x09;

                byte[] key_action = new byte[256];

                // Only byte 1 of the 4-byte header is set; steps start at byte 4 to match the
                // constructor's reading offset.
                key_action[1] = 0x01;

                if (macro.Value.MacroActionSequence != null)
                {
                    int current_action_index = 4;

                    // Stays false until the first key or mouse action is written and is never
                    // reset, so only intervals before any action are dropped.
                    bool is_empty = false;
                    foreach (var action in macro.Value.MacroActionSequence)
                    {

                        switch (action)
                        {
                            case MacroReleaseKeyboardAction release_keyboard:
                                var usb_scancode = ConvertToUSBScancode(release_keyboard.Scancode, kb_layout);

                                key_action[current_action_index] = 0x10; current_action_index++;
                                // Only the first byte of the converted code is stored.
                                key_action[current_action_index] = usb_scancode.First(); current_action_index++;
                                is_empty = true;
                                break;
                            case MacroPressKeyboardAction press_keyboard:
                                var usb_scancode_2 = ConvertToUSBScancode(press_keyboard.Scancode, kb_layout);
                                key_action[current_action_index] = 0x00; current_action_index++;
                                key_action[current_action_index] = usb_scancode_2.First(); current_action_index++;
                                is_empty = true;
                                break;
                            case MacroPressMouseButtonAction press_mouse_button:
                                key_action[current_action_index] = 0x00; current_action_index++;
                                key_action[current_action_index] = KeyboardActionTable.MacroMouseButtonMap[press_mouse_button.Scancode]; current_action_index++;
                                is_empty = true;

                                break;
                            case MacroReleaseMouseButtonAction release_button:
                                key_action[current_action_index] = 0x10; current_action_index++;
                                key_action[current_action_index] = KeyboardActionTable.MacroMouseButtonMap[release_button.Scancode]; current_action_index++;
                                is_empty = true; break;
                            case MacroMouseWheelUpAction wheel_up:
                                key_action[current_action_index] = 0x00; current_action_index++;
                                key_action[current_action_index] = 0xF6; current_action_index++;
                                is_empty = true;
                                break;
                            case MacroMouseWheelDownAction wheel_down:
                                key_action[current_action_index] = 0x00; current_action_index++;
                                key_action[current_action_index] = 0xF7; current_action_index++;
                                is_empty = true;
                                break;
                            case MacroIntervalAction interval:
                                if (is_empty)
                                {
                                    // Delays are stored in 10 ms units, truncated, and only the
                                    // low 16 bits are kept: 1234 ms gives 123, written as 0x00,
                                    // 0x7B.
                                    uint wait_ms = interval.Interval / 10;
                                    key_action[current_action_index] = (byte)(wait_ms >> 8); current_action_index++;
                                    key_action[current_action_index] = (byte)(wait_ms); current_action_index++;
                                }
                                break;
                        }
                    }
                }

                // A block is added even when MacroActionSequence is null, so every map entry keeps
                // its id.
                Macros.Add(key_action);
                Logger.Trace("set macro current_macro_id = {0}", current_macro_id);
                current_macro_id++;
            }
        }

        /// <summary>
        /// Does nothing and returns -1 unless f is a keyboard action; otherwise it returns the
        /// key's layout index.
        /// </summary>
        internal int SetAction(IDeviceButtonAction current, IBareButtonAction f, byte[] defaultProfileData)
        {
            int current_matrix_index = -1;

            if(f is KBBaseAction kb)
            {
                current_matrix_index = US86LayoutKeyboard.GetKeyMatrixRaw(current.DefaultAction);
                var current_scancode = KeyboardActionTable.GetKeyMatrixRaw(current.DefaultAction);

                // The slot is found by searching the default profile for the key's default code,
                // and the same byte offset is then written in Matrix.
                var default_offset = GetKeyOffset(defaultProfileData, current_scancode[0], current_scancode[1]);
                var new_scancode = KeyboardActionTable.GetKeyMatrixRaw(kb);

                Matrix[default_offset] = new_scancode[0];
                Matrix[default_offset + 1] = new_scancode[1];

                // For layout index 75 the next two-byte slot also gets the new code.
                if (current_matrix_index == 75)
                {
                    default_offset += 2;
                    Matrix[default_offset] = new_scancode[0];
                    Matrix[default_offset + 1] = new_scancode[1];
                }

                current.CurrentAction = f;
                // Sends the updated matrix at once; no packet goes out if nothing changed.
                this.WriteKeyMatrixPacket();
            }
            return current_matrix_index;
        }

        /// <summary>
        /// Like SetAction, but writes into the caller's Fn_Matrix and sends no packet, so the
        /// caller must send the change itself.
        /// </summary>
        internal int SetAction_Fn(IDeviceButtonAction current, IBareButtonAction f, byte[] defaultProfileData, byte[] Fn_Matrix)
        {
            int current_matrix_index = -1;

            if (f is KBBaseAction kb)
            {
                current_matrix_index = US86LayoutFunction.GetKeyMatrixRaw(current.DefaultAction);
                var current_scancode = ((KBBaseAction)current.DefaultAction).Scancode;

                int default_offset = -1;
                // Layout index 82 uses the second slot holding the default code instead of the
                // first.
                if(current_matrix_index == 82)
                {
                    default_offset = GetKeyOffset_Fn_Two(defaultProfileData, current_scancode[0], current_scancode[1]);
                }
                else
                {
                    default_offset = GetKeyOffset_Fn(defaultProfileData, current_scancode[0], current_scancode[1]);
                }

                
                // Returns -1 without changing anything when the default code is not in the Fn
                // area.
                if(default_offset < 0)
                {
                    return -1;
                }

                var new_scancode = new byte[2];
                // A code from the action table is used when there is one; otherwise the action's
                // own Scancode is written.
                var compared_scancode = KeyboardActionTable.GetKeyMatrixRaw(kb);

                if (compared_scancode != null)
                {
                    new_scancode = compared_scancode;
                }
                else
                {
                    new_scancode = kb.Scancode;
                }



                // default_offset is relative to the Fn area's start, so it indexes Fn_Matrix
                // directly.
                Fn_Matrix[default_offset] = new_scancode[0];
                Fn_Matrix[default_offset + 1] = new_scancode[1];

                if (current_matrix_index == 75)
                {
                    default_offset += 2;
                    Fn_Matrix[default_offset] = new_scancode[0];
                    Fn_Matrix[default_offset + 1] = new_scancode[1];
                }

                current.CurrentAction = f;
            }
            return current_matrix_index;
        }

        /// <summary>
        /// Sends Matrix followed by every macro block, then the macro count, under the
        /// "WriteKeyMatrixPacket" message on the device's bus.
        /// </summary>
        protected void WriteKeyMatrixPacket()
        {
            List<byte> keyboardMatrix = new List<byte>(Matrix);

            foreach (var macro in Macros)
            {
                keyboardMatrix.AddRange(macro);
            }

            string this_packet = Convert.ToBase64String(keyboardMatrix.ToArray());

            // Identical packets are sent only once in a row.
            if (String.Compare(this_packet, buffered_matrix_packet) != 0)
            {
                buffered_matrix_packet = this_packet;
                Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((buffered_matrix_packet, MacrosMap.Count), "WriteKeyMatrixPacket");
            }
            else


                Logger.Trace("Ignore Write");

        }

        /// <summary>
        /// Copies bytes 4 to 63 of each full 64-byte chunk into the start of the same chunk
        /// position, leaves the last four bytes of each chunk zero, and appends six fixed trailer
        /// bytes.
        /// </summary>
        public byte[] SetData(byte[] mBytes)
        {
            // The result is six bytes longer than the input; bytes of a partial last chunk are not
            // copied.
            byte[] mNewBytes = new byte[mBytes.Length + 6];
            var length = mBytes.Length / 64;
            for (int i = 0; i < length; i++)
            {
                Array.Copy(mBytes, 4 + (i * 64), mNewBytes, i * 64, 60);
            }

            byte[] array2 = new byte[]
            {
                7,
                6,
                6,
                6,
                8,
                6
            };

            array2.CopyTo(mNewBytes, mNewBytes.Length - array2.Length);
            return mNewBytes;
        }

        /// <summary>
        /// Scans the first 160 two-byte slots and returns the byte offset of the first match, so a
        /// match in slot 5 returns 10; returns -1 when none matches.
        /// </summary>
        public int GetKeyOffset(byte[] mMatrix, byte keyData1, byte keyData2)
        {
            int offset = 0;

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
        /// Scans 160 slots from byte 1088 and returns the offset relative to 1088: a match at byte
        /// 1100 returns 12.
        /// </summary>
        public int GetKeyOffset_Fn(byte[] mMatrix, byte keyData1, byte keyData2)
        {
            int offset = 1088;

            for (int i = 0; i < 160; i++)
            {
                if (mMatrix[offset] == keyData1 && mMatrix[offset + 1] == keyData2)
                {
                    return (i * 2);
                }
                offset += 2;
            }
            return -1;
        }

        /// <summary>
        /// Same scan as GetKeyOffset_Fn, but returns the relative offset of the second match.
        /// </summary>
        public int GetKeyOffset_Fn_Two(byte[] mMatrix, byte keyData1, byte keyData2)
        {
            int offset = 1088;

            int count = 0;
            for (int i = 0; i < 160; i++)
            {
                if (mMatrix[offset] == keyData1 && mMatrix[offset + 1] == keyData2)
                {
                    count++;
                    if(count == 2)
                    {
                        return (i * 2);
                    }
                    
                }
                offset += 2;
            }
            return -1;
        }
    }
}
