/*
 * Exercises the KG839US profile's read and write round trip and the Fn and trigger layout tables
 * of three keyboard modules. Connect pairs a DeviceClient with the MessageBus registered in Splat
 * under the device's path, then parses a packet into a profile. Sent subscribes to one bus
 * contract before the action under test, so each posted packet is captured in order. Reread parses
 * the profile's own GetRawPacket output, so each change is checked after a full serialize and
 * parse rather than in memory. The last two tests call the static tables directly, with no device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Galbetor.Service;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Keyboard;
using ReactiveUI;
using Splat;
using Xunit;
using KG839USProfile = Galbetor.Module.KG839US.Protocol.Profile;
using KG839USTable = Galbetor.Module.KG839US.Protocol.Layout.Mutation.KeyboardActionTable;
using JP837Function = Galbetor.Module.KG837URJP.Protocol.Layout.Mutation.US86LayoutFunction;
using JP837Trigger = Galbetor.Module.KG837URJP.Protocol.Layout.Mutation.US86LayoutTrigger;
using JP839Function = Galbetor.Module.KG839U.Protocol.Layout.Mutation.US86LayoutFunction;
using JP839Trigger = Galbetor.Module.KG839U.Protocol.Layout.Mutation.US86LayoutTrigger;
using US839Function = Galbetor.Module.KG839US.Protocol.Layout.Mutation.US86LayoutFunction;
using US839Trigger = Galbetor.Module.KG839US.Protocol.Layout.Mutation.US86LayoutTrigger;

namespace JalnoVia.Tests
{
    /// <summary>
    /// The 1408-byte keyboards: their layout tables, and the KG839US's profile (the others keep
    /// the same code in their own modules) built on its DeviceClient as the program builds it,
    /// from the packet the module builds in (the stand-in's keyboard holds the same).
    /// Until a sync has listed the profile as a hardware slot the client sends nothing to the
    /// service, so what the profile writes is taken from the device's bus.
    /// </summary>
    public class KG83xTests
    {
        /// <summary>
        /// The packet every test starts from. Later assertions compare written output against
        /// slices of it, so they rely on it still holding the bytes it was read with.
        /// </summary>
        private static readonly byte[] DeviceProfile = ConnectedDevice.StandInProfile("KG839US");

        /// <summary>
        /// The bus is looked up with the device path as its Splat contract, which lets the caller
        /// listen to what this client posts. The profile reads the packet through a BinaryReader
        /// over a MemoryStream of the given bytes.
        /// </summary>
        private static KG839USProfile Connect(byte[] packet, out MessageBus bus)
        {
            var device = ConnectedDevice.Of("KG839US", "KG839US_0");
            var client = new Galbetor.Module.KG839US.DeviceClient(device);
            bus = Locator.Current.GetService<MessageBus>(device.DevicePath);
            return new KG839USProfile(client, new BinaryReader(new MemoryStream(packet)));
        }

        /// <summary>
        /// The discarded bus is not needed here, because only the parsed state of the new profile
        /// is checked.
        /// </summary>
        private static KG839USProfile Reread(KG839USProfile profile) => Connect(profile.GetRawPacket(), out _);

        /// <summary>
        /// Each message on the contract is a Base64 string; it is decoded and appended in arrival
        /// order. Call this before the write under test, since the subscription only sees messages
        /// posted after it.
        /// </summary>
        private static List<byte[]> Sent(MessageBus bus, string contract)
        {
            var sent = new List<byte[]>();
            bus.Listen<string>(contract).Subscribe(packet => sent.Add(Convert.FromBase64String(packet)));
            return sent;
        }

        [Fact]
        public void ProfileIsReadAndWrittenBackWithItsKeySetTail()
        {
            var profile = Connect(DeviceProfile, out _);

            // The output is longer than the input: the parsed 1408 bytes come first, followed by a
            // tail.
            var written = profile.GetRawPacket();

            Assert.Equal(DeviceProfile, written.Take(1408));
            // The tail is 1704 zero bytes and a final 1, so the written packet is 1408 + 1704 + 1
            // = 3113 bytes.
            Assert.Equal(new byte[1704].Concat(new byte[] { 1 }), written.Skip(1408));
            Assert.Equal(written, Reread(profile).GetRawPacket());
            // Parsing only the first 3112 bytes, without the final 1, still gives the full
            // 3113-byte output, so the profile supplies that byte itself.
            Assert.Equal(written, Connect(written.Take(1408 + 1704).ToArray(), out _).GetRawPacket());
            // Read from the packet: both points come back as the string "1.0", the USB backlight
            // flag is off, and the other two flags are on.
            Assert.Equal(new object[] { "1.0", "1.0", false, true, true }, new object[] { profile.GetTriggerPoint1(), profile.GetResetPoint(), profile.GetUsbBackLight(), profile.GetAntiMalfunction(), profile.GetGameModeDisableWin() });
        }

        [Fact]
        public void KeyRemappedOnEachLayerIsSentAndReadBack()
        {
            var profile = Connect(DeviceProfile, out var bus);
            (string Matrix, int MacroCount) matrix = default;
            // The key matrix is posted as a tuple of a Base64 matrix and a macro count, so it is
            // captured here rather than through Sent. Only the last such message is kept.
            bus.Listen<(string, int)>("WriteKeyMatrixPacket").Subscribe(packet => matrix = packet);
            // The Fn matrix goes out on the same contract that the trigger points use in the next
            // test.
            var fnMatrix = Sent(bus, "WriteWriteActionPoint");
            // Caps Lock is found by its default action rather than by position; Single fails if
            // more than one key has that default.
            var capsLock = profile.KeyActions.GetKeyMatrix().Single(key => key.DefaultAction.Equals(new KBAction(new byte[] { KBKeyboardCode.CapsLock })));
            var f1 = US839Function.KeyMatrix.Single(key => key.Offset == 1);

            // The original packet is passed along with the target action. A negative result counts
            // as failure.
            Assert.True(profile.KeyActions.SetAction(capsLock, KG839USTable.VolMute, DeviceProfile) >= 0);
            Assert.Equal(1, profile.KeyActions.SetAction_Fn(new DeviceButtonAction(f1.DeviceOffset, f1.KeyAction, f1.KeyAction), KG839USTable.VolMute, DeviceProfile, profile.Fn_Matrix));
            // Single below requires exactly one post on this contract across both SetAction calls
            // and this one.
            profile.WriteWriteActionPoint(profile.Fn_Matrix);

            // The main-layer matrix posted during SetAction matches the profile's in-memory matrix
            // byte for byte, and no macros are counted.
            Assert.Equal(profile.KeyActions.Matrix, Convert.FromBase64String(matrix.Matrix));
            Assert.Equal(0, matrix.MacroCount);
            Assert.Equal(profile.Fn_Matrix, fnMatrix.Single());
            var reread = Reread(profile);
            // After the round trip, exactly one key reports as modified, and it is the one whose
            // default is Caps Lock.
            Assert.Equal(new[] { "Caps Lock" }, reread.KeyActions.GetKeyMatrix().Where(key => key.IsModified()).Select(key => ((KBAction)key.DefaultAction).Name));
            Assert.Same(KG839USTable.VolMute, reread.KeyActions.GetKeyMatrix().Single(key => key.IsModified()).CurrentAction);
            // Bytes 8 and 9 of the reread Fn matrix decode to the same VolMute instance, so the
            // Offset 1 remap survives the round trip.
            Assert.Same(KG839USTable.VolMute, KG839USTable.GetKeyMatrixAction(reread.Fn_Matrix.Skip(8).Take(2).ToArray()));
            // The first 8 bytes of the reread Fn matrix match packet bytes 1088 to 1095 as read,
            // so the remap leaves them untouched.
            Assert.Equal(DeviceProfile.Skip(1088).Take(8), reread.Fn_Matrix.Take(8));
        }

        [Fact]
        public void TriggerPointsGoOutInTenthsAndRapidTriggerTakesTheLowestFreeSlot()
        {
            var profile = Connect(DeviceProfile, out var bus);
            var points = Sent(bus, "WriteWriteActionPoint");
            var keys = profile.KeyActions.GetKeyMatrix().ToList();

            profile.SetTriggerPoint1("1.5");

            // Points are stored in tenths: "1.5" becomes 15, and GetPointData turns 15 back into
            // "1.5".
            Assert.Equal(15, profile.SetPointData("1.5"));
            Assert.Equal("1.5", profile.GetPointData(15));
            var keyIndexes = US839Trigger.GetKeyIndexList();
            // The posted block is the 192 bytes at packet offset 704. Each key in the trigger
            // index list that held 10 (1.0) is raised to 15. Bytes outside the list, or holding
            // another depth, pass through as read.
            Assert.Equal(DeviceProfile.Skip(704).Take(192).Select((depth, i) => keyIndexes.Contains(i) && depth == 10 ? (byte)15 : depth), points.Single());
            profile.SetResetPoint("2.0");
            Assert.Equal(new[] { "1.5", "2.0" }, new[] { profile.GetTriggerPoint1(), profile.GetResetPoint() });
            // With no rapid-trigger action assigned, the trigger code is 0.
            Assert.Equal(0, profile.GetTriggerCode());
            profile.KeyActions.SetAction(keys[0], KG839USTable.RT1, DeviceProfile);
            profile.KeyActions.SetAction(keys[1], KG839USTable.RT3, DeviceProfile);
            // Assigning RT1 and RT3 to the first two keys gives code 1, not a value matching
            // either action's number.
            Assert.Equal(1, profile.GetTriggerCode());
        }

        [Fact]
        public void LightingEffectAndKeyMaskAreSentAsTheLightingBlock()
        {
            var profile = Connect(DeviceProfile, out var bus);
            var sent = Sent(bus, "WriteLightingPacket");
            var lighting = profile.LightingParam;
            // F1 is found by its key action in the lighting matrix, not by offset.
            var f1 = lighting.KeyMatrix.Single(key => key.KeyAction.Equals(new KBAction(new byte[] { KBKeyboardCode.F1 })));

            lighting.SetLightingEffect(4, Color.FromRgb(0x11, 0x22, 0x33), Color.FromRgb(0, 0, 0), false);
            lighting.SetCustomLightingOfSelectedKey(new HashSet<IDeviceButtonAction> { new DeviceButtonAction(f1.DeviceOffset, f1.KeyAction, f1.KeyAction) });

            // Each of the two calls posts one lighting packet: first the effect, then the key
            // mask.
            Assert.Equal(2, sent.Count);
            // Only bytes 0, 1, 2, 5 and 16 to 18 are checked. Byte 2 holds 5 for effect 4, and
            // bytes 16 to 18 hold the colour 11 22 33.
            Assert.Equal(new byte[] { 0x14, 0x01, 0x05, 0x00, 0x11, 0x22, 0x33 }, new[] { 0, 1, 2, 5, 16, 17, 18 }.Select(i => sent[0][i]));
            // Bytes 0x30 to 0x3F form a 128-bit mask. BitArray numbers bits from the low bit of
            // byte 0x30 upward, so offset n is bit n % 8 of byte 0x30 + n / 8.
            var mask = new BitArray(sent[1].Skip(0x30).Take(0x10).ToArray());
            // Only F1's bit is set, so selecting one key clears every other.
            Assert.Equal(new[] { f1.DeviceOffset }, Enumerable.Range(0, mask.Length).Where(i => mask[i]));
            // The selection reads back as scancodes, here F1's alone.
            Assert.Equal(((KBBaseAction)f1.KeyAction).Scancode, lighting.GetCustomLightingOfSelectedKey().Single());
        }

        [Fact]
        public void FnLayerTellsApartTheKeysThatShareADefaultCode()
        {
            // Page Down and the key left of it both hold 4E 00 on the Fn layer; the remap takes the
            // second match for the id of Page Down (84 on the JP layout, 82 on the US one).
            var pageDown = new KBBaseAction(new byte[] { 0x4E, 0x00 }, "Page Down");
            // The same two bytes with an empty name select the other of the two matches.
            var plain = new KBBaseAction(new byte[] { 0x4E, 0x00 }, "");

            // Both JP modules give 84, and the US module gives 2 less.
            Assert.Equal(new[] { 84, 84, 82 }, new[] { JP837Function.GetKeyMatrixRaw(pageDown), JP839Function.GetKeyMatrixRaw(pageDown), US839Function.GetKeyMatrixRaw(pageDown) });
            // The unnamed key is 12 below Page Down on every layout, again 2 less on US.
            Assert.Equal(new[] { 72, 72, 70 }, new[] { JP837Function.GetKeyMatrixRaw(plain), JP839Function.GetKeyMatrixRaw(plain), US839Function.GetKeyMatrixRaw(plain) });
            // A third name matches neither entry, and the Fn table answers -1.
            Assert.Equal(-1, JP837Function.GetKeyMatrixRaw(new KBBaseAction(new byte[] { 0x4E, 0x00 }, "Other")));
        }

        [Fact]
        public void TriggerTableGivesEachKeyItsByteInThePointBlocks()
        {
            var space = new KBAction(new byte[] { 0x2C }, true);
            // Each tuple pairs one module's lookup with its full index list, so the same body
            // checks all three layouts.
            foreach (var table in new (Func<KBBaseAction, int> Find, Func<System.Collections.Generic.List<int>> All)[]
                     { (JP837Trigger.GetKeyMatrixRaw, JP837Trigger.GetKeyIndexList), (JP839Trigger.GetKeyMatrixRaw, JP839Trigger.GetKeyIndexList), (US839Trigger.GetKeyMatrixRaw, US839Trigger.GetKeyIndexList) })
            {
                var all = table.All();
                // The space bar's two halves are bytes 159 and 160; a byte is 4..191 of a 192-byte
                // block, past the blocks' 4-byte headers.
                Assert.Contains(table.Find(space), new[] { 159, 160 });
                Assert.Contains(160, all);
                // Code 0x29 lands on byte 4, the first byte that any key may use.
                Assert.Equal(4, table.Find(new KBAction(new byte[] { 0x29 }, true)));
                // An unknown code gives 0 here, where the Fn table gives -1.
                Assert.Equal(0, table.Find(new KBBaseAction(new byte[] { 0x99, 0x99 }, "")));
                // offset % 64 >= 4 keeps keys off bytes 0 to 3, 64 to 67 and 128 to 131. For
                // example, 160 % 64 = 32 passes, while 66 would fail.
                Assert.All(all, offset => Assert.True(offset % 64 >= 4));
            }
        }
    }
}
