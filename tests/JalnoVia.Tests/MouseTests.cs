/*
 * Checks the mouse modules' tables without a device: the DPI table's two maps, the DPI levels and
 * trailing bytes of the default packet, macro ids per profile and button, and the action table's
 * encoding of buttons and media keys.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using Xunit;
using DefaultProfile = Galbetor.Module.MG646A.Protocol.DefaultProfile;
using DPITable = Galbetor.Module.MG622AB.Protocol.DPITable;
using MouseActionTable = Galbetor.Module.MG622A.Protocol.Layout.Mutation.MouseActionTable;

namespace JalnoVia.Tests
{
    /// <summary>
    /// The mice's tables and default packet. Their Profile takes the module's DeviceClient, whose
    /// constructor reads the WPF main window through Application.Current.Dispatcher and starts
    /// DispatcherTimers, so under Mono the packet parse, the remap and the macro's device form
    /// are reached only through the tables they rest on.
    /// </summary>
    public class MouseTests
    {
        [Fact]
        public void DpiGoesToTheDeviceAsItsTableIndexAndComesBack()
        {
            // Both pairs fit index = dpi / 50 - 1: 1600 / 50 - 1 = 31, and 12000 / 50 - 1 = 239.
            Assert.Equal(31, DPITable.DPI2Index[1600]);
            Assert.Equal(12000, DPITable.Index2DPI[239]);
            // Each multiple of 50 from 50 to 26000 round-trips, and MG638A's table gives the same
            // index as MG622AB's.
            for (var dpi = 50; dpi <= 26000; dpi += 50)
            {
                Assert.Equal(dpi, DPITable.Index2DPI[DPITable.DPI2Index[dpi]]);
                Assert.Equal(DPITable.DPI2Index[dpi], Galbetor.Module.MG638A.Protocol.DPITable.DPI2Index[dpi]);
            }
            // A value between steps of 50 has no entry at all.
            Assert.False(DPITable.DPI2Index.ContainsKey(1625));
        }

        [Fact]
        public void TheDefaultProfileHoldsFiveTableLevelsAndReadsBothTrailingRates()
        {
            var raw = DefaultProfile.Raw;
            // Five levels of four bytes each, starting at offset 82: X is read at 82 + 4i and Y at
            // 84 + 4i. For example, level 2 reads bytes 90 and 92.
            var levels = Enumerable.Range(0, 5).Select(i => (X: BitConverter.ToUInt16(raw, 82 + 4 * i), Y: BitConverter.ToUInt16(raw, 84 + 4 * i))).ToList();

            Assert.True(raw.Length > 130);
            Assert.All(levels, level => Assert.Equal(level.X, level.Y));
            // The levels hold table indexes, not DPI values; through Index2DPI they give 400 to
            // 6400.
            Assert.Equal(new[] { 400, 800, 1600, 3200, 6400 }, levels.Select(level => DPITable.Index2DPI[level.X]));
            // Byte 105 is one less than the level count, and byte 103 falls within 0 to that
            // value.
            Assert.Equal(5, raw[105] + 1);
            Assert.InRange(raw[103], 0, raw[105]);
            // Byte 102 and the last two bytes of the packet are all 0x08.
            Assert.Equal(new byte[] { 0x08, 0x08, 0x08 }, new[] { raw[102], raw[raw.Length - 2], raw[raw.Length - 1] });
        }

        [Fact]
        public void AMacroTakesTheIdOfItsButtonAndProfile()
        {
            var offsets = new[] { 0, 1, 2, 5, 6, 7, 8, 9 };
            // Offsets 3 and 4 are skipped. On MG622A, profile 0's eight offsets take ids 1 to 8;
            // on MG638A, profile 1's take 9 to 16.
            Assert.Equal(Enumerable.Range(1, 8), offsets.Select(o => (int)Galbetor.Module.MG622A.Protocol.Layout.Mutation.MacroIdMap.GetMacroId(0, o)));
            Assert.Equal(Enumerable.Range(9, 8), offsets.Select(o => (int)Galbetor.Module.MG638A.Protocol.Layout.Mutation.MacroIdMap.GetMacroId(1, o)));
            // MG622AB gives offset 3 in profile 0 the id 255.
            Assert.Equal(255, Galbetor.Module.MG622AB.Protocol.Layout.Mutation.MacroIdMap.GetMacroId(0, 3));
            Assert.Contains(12, Galbetor.Module.MG622AB.Protocol.Layout.Mutation.MacroIdMap.GetProfileMacroIdSet(1));
        }
    
        [Fact]
        public void AButtonsSetKeyActionCodeLeadsBackToItAndMacroButtonsTakeTheirByte()
        {
            var right = new MouseButtonAction(MouseButton.Right);

            // The right button encodes as 0xB1 followed by four zero bytes.
            Assert.Equal(new byte[] { 0xB1, 0, 0, 0, 0 }, MouseActionTable.GetKeyMatrixRaw(right));
            Assert.Equal(right, MouseActionTable.GetKeyMatrixAction(MouseActionTable.GetKeyMatrixRaw(right)));
            // VolUp passes through the mouse table too: 07 06 encodes and decodes back to the same
            // table instance.
            Assert.Same(MouseActionTable.VolUp, MouseActionTable.GetKeyMatrixAction(MouseActionTable.GetKeyMatrixRaw(new KBBaseAction(new byte[] { 0x07, 0x06 }))));
            // XButton1, whose enum value is 3, converts to 4 and back, so the conversion is not
            // the enum value.
            Assert.Equal(4, MouseActionTable.ConvertMacroMouseButton(MouseButton.XButton1));
            Assert.Equal(MouseButton.XButton1, MouseActionTable.ConvertMacroMouseButton((byte)4));
        }
    }
}
