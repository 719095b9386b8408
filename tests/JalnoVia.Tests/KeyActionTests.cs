/*
 * Checks the keyboard action types and scancode conversion. The KG828UR table turns two-byte
 * device codes into actions and back. KBAction equality compares codes regardless of name.
 * Scancode converts HID usages to PS/2 set 1 and back.
 */
using System.Collections.Generic;
using Galbetor.Scancode.Table;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Xunit;
using KG828URActionTable = Galbetor.Module.KG828UR.Protocol.Layout.Mutation.KeyboardActionTable;

namespace JalnoVia.Tests
{
    public class KeyActionTests
    {
        [Fact]
        public void KG828URTableFindsActionsBackFromTheirCodes()
        {
            // 0x02 0x08 decodes to Left Shift, whose name is just "Shift".
            var shift = KG828URActionTable.GetKeyMatrixAction(new byte[] { 0x02, 0x08 });
            Assert.Equal(new KBAction(new byte[] { KBKeyboardCode.LeftShift }), shift);
            Assert.Equal("Shift", shift.Name);
            // Esc, built with the flag set, encodes with a second byte of 0x00, while Right Alt
            // encodes with 0x08.
            Assert.Equal(new byte[] { 0x29, 0x00 }, KG828URActionTable.GetKeyMatrixRaw(new KBAction(new byte[] { KBKeyboardCode.Esc }, true)));
            Assert.Equal(new byte[] { 0x40, 0x08 }, KG828URActionTable.GetKeyMatrixRaw(new KBAction(new byte[] { KBKeyboardCode.RightAlt })));
            Assert.Same(KG828URActionTable.VolUp, KG828URActionTable.GetKeyMatrixAction(new byte[] { 0x07, 0x06 }));
            // A code absent from the table gives null rather than throwing.
            Assert.Null(KG828URActionTable.GetKeyMatrixAction(new byte[] { 0xE0, 0x08 }));
        }

        [Fact]
        public void ActionsWithOneCodeAreEqualYetBothFitInOneTable()
        {
            var first = new KBAction(new byte[] { 0x32 }, true);
            var second = new KBAction(new byte[] { 0x32 }, true);
            // Both adds succeed even though the two keys compare equal. Dictionary checks hash
            // codes before Equals, so the two actions' hash codes must differ.
            var table = new Dictionary<IBareButtonAction, byte[]> { { first, new byte[] { 0x32, 0x00 } }, { second, new byte[] { 0x32, 0x00 } } };

            Assert.True(first.Equals(second));
            // The name is ignored, but the code length is not: 0x32 equals 0x32 named "other", yet
            // not 0x32 0x00.
            Assert.True(first.Equals(new KBBaseAction(new byte[] { 0x32 }, "other")));
            Assert.False(first.Equals(new KBBaseAction(new byte[] { 0x32, 0x00 })));
            Assert.Equal(2, table.Count);
        }

        [Fact]
        public void HidUsageIsNamedAndConvertedToPs2Set1AndBack()
        {
            var esc = new KBAction(new byte[] { 0x29 });
            var up = new KBAction(new byte[] { 0x52 });

            Assert.Equal("Esc", esc.Name);
            Assert.Equal("Up", up.Name);
            Assert.Equal(new byte[] { 0x01 }, Scancode.ConvertToPS2Set1(esc.Scancode));
            Assert.Equal(new byte[] { 0xE0, 0x48 }, Scancode.ConvertToPS2Set1(up.Scancode));
            Assert.Equal(up.Scancode, Scancode.ConvertToUSBHID(new byte[] { 0xE0, 0x48 }));
            Assert.Equal(esc.Scancode, Scancode.ConvertToUSBHID(Scancode.ConvertToPS2Set1(esc.Scancode)));
        }
    }
}
