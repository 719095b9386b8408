/*
 * Works out which KG838 keyboard layout a device uses and supplies the matching key matrices,
 * logical layouts, name keys and accepted scancodes. It also defines a stored profile model that
 * is compared by its raw packet bytes. The layout and matrix getters take a device but return
 * fixed tables, so only the name helpers depend on the device, through GetKG838KeyboardLayout.
 */
using Galbetor.Module.KG838.Protocol;
using Galbetor.Module.KG838.Protocol.Layout;
using Galbetor.Module.KG838.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using NLog;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace Galbetor.Module.KG838
{
    public static class KG838Extra
    {
        public static int GetKG838KeyboardLayout(PrimitiveDevice device)
        {
            // A path containing pid_10c9 gives 2 without reading Extra; otherwise the mode comes
            // from Extra["deviceMode"]. Any failure, such as a missing key, shows a message box
            // and then throws, so callers never get a default value.
            try
            {
                if (device.DevicePath.Contains("pid_10c9"))
                {
                    return 2;
                }
                return device.Extra["deviceMode"].ToObject<int>();
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show($"Sorry! We cann't detect your KG838 device, please updating this Application.");
            }
            throw new InvalidOperationException("The KG838 keyboard layout could not be detected.");
        }

        public static string GetLayoutAwareableName(PrimitiveDevice device)
        {
            return $"KG838_{GetKG838KeyboardLayout(device)}";
        }

        /// <summary>
        /// With mode 2, a null name gives KG838_2 and the name A gives KG838_2_A.
        /// </summary>
        public static string GetKG838LayoutAwareableName(PrimitiveDevice device, string name = null)
        {
            if (name is null)
                return $"KG838_{GetKG838KeyboardLayout(device)}";
            return $"KG838_{GetKG838KeyboardLayout(device)}_{name}";
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(PrimitiveDevice device)
            => US86LayoutLighting.KeyMatrix;


        public static ISet<KeyPosition> GetDeviceMatrixOfAction(PrimitiveDevice device)
            => US86LayoutKeyboard.KeyMatrix;

        public static IList<IKeyLayoutLocation> GetLogicLayout(PrimitiveDevice device)
        {
            return Standard88_JP_838.Locations;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout_Light(PrimitiveDevice device)
        {
            return Standard85_JP_838.Locations;
        }

        public static ISet<byte[]> GetAcceptPS2Set1Scancode(PrimitiveDevice device)
        {
            // Set entries are distinct by array reference, not by contents. Scancodes come from
            // the lighting matrix, and only keys whose action is a KBAction add one.
            var keys = new HashSet<byte[]>();
            foreach (var keyPostion in GetDeviceMatrixOfLighting(device))
            {
                if (keyPostion.KeyAction is Galbetor.UI.KeyAction.Keyboard.KBAction keyboardAction)
                {
                    keys.Add(keyboardAction.Scancode);
                }
            }
            return keys;
        }
    }

    /// <summary>
    /// 用于数据库存储的配置文件，Model
    /// </summary>
    public class ProfileRaw : Galbetor.Database.BaseModel, IEquatable<ProfileRaw>
    {
        public string ProfileName { get; set; }
        public byte[] ProfileRawPacket { get; set; }

        public int ProfileType { get; set; }

        public ProfileRaw()
        {
        }

        /// <summary>
        /// Equality looks only at the packet bytes and ignores the name and type. A null other
        /// gives false.
        /// </summary>
        public bool Equals(ProfileRaw other)
        {
            if (other is null)
            {
                return false;
            }
            if (this.ProfileRawPacket.SequenceEqual(other.ProfileRawPacket))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies bytes 323 and 384 from the given data into this packet first, so those two
        /// positions never cause a mismatch. This changes the stored packet, and both arrays must
        /// be longer than 384 bytes.
        /// </summary>
        internal bool CompareWith(byte[] binaryData0)
        {
            this.ProfileRawPacket[323] = binaryData0[323];
            this.ProfileRawPacket[384] = binaryData0[384];
            return this.ProfileRawPacket.SequenceEqual(binaryData0);
        }
    }
}
