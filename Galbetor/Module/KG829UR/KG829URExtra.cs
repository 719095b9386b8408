/*
 * Extension methods on PrimitiveDevice read the device's layout number from its Extra data and map
 * it to key matrices, a logical key layout and layout-tagged names. Every other method goes
 * through GetKG829URKeyboardLayout, so a device whose mode can't be read shows a message box and
 * then throws NotSupportedException. Only layout 0 maps to tables; any other number yields null
 * from the matrix and layout getters.
 */
using Galbetor.Service;
using Galbetor.Module.KG829UR.Protocol.Layout.Mutation;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Galbetor.Module.KG829UR
{
    public static class KG829URExtra
    {

        public static int GetKG829URKeyboardLayout(this PrimitiveDevice device)
        {
            try
            {
                // The "deviceMode" entry is converted to int; a missing key or an unconvertible
                // value lands in the catch below.
                return device.Extra["deviceMode"].ToObject<int>();
            }
            catch (Exception)
            {
                MessageBox.Show("Sorry! We cann't detect your KG829UR device, please updating this Application.");
            }

            // After the message box closes, the caller still gets NotSupportedException; no
            // fallback layout is returned.
            throw new NotSupportedException();
        }

        public static string GetLayoutAwareableName(this PrimitiveDevice device)
        {
            return $"KG829UR_{GetKG829URKeyboardLayout(device)}";
        }

        public static string GetKG829URLayoutAwareableName(this PrimitiveDevice device, string name = null)
        {
            // For example, layout 0 with no name gives "KG829UR_0", and with name "Fn" gives
            // "KG829UR_0_Fn".
            if (name == null) return $"KG829UR_{GetKG829URKeyboardLayout(device)}";
            return $"KG829UR_{GetKG829URKeyboardLayout(device)}_{name}";
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(this PrimitiveDevice device)
        {
            int layout = GetKG829URKeyboardLayout(device);
            ISet<KeyPosition> KeyMatrix = null;

            // Any layout other than 0 leaves the result null.
            if (layout == 0) KeyMatrix = US68LayoutLighting.KeyMatrix;

            return KeyMatrix;
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfAction(this PrimitiveDevice device)
        {
            int layout = GetKG829URKeyboardLayout(device);
            ISet<KeyPosition> KeyMatrix = null;

            if (layout == 0) KeyMatrix = US68LayoutKeyboard.KeyMatrix;

            return KeyMatrix;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout(this PrimitiveDevice device)
        {
            int layout = GetKG829URKeyboardLayout(device);
            IList<IKeyLayoutLocation> Locations = null;

            if (layout == 0) Locations = Standard68.Locations;

            return Locations;
        }

        public static ISet<byte[]> GetAcceptPS2Set1Scancode(this PrimitiveDevice device)
        {
            // HashSet<byte[]> compares arrays by reference, so two separate arrays with equal
            // bytes are both kept.
            HashSet<byte[]> Set = new HashSet<byte[]>();

            // Scancodes are gathered from the lighting matrix, not the action matrix.
            foreach (var item in GetDeviceMatrixOfLighting(device))
            {
                // Keys whose action is not a KBAction add nothing.
                if (item.KeyAction is KBAction action)
                {
                    Set.Add(action.Scancode);
                }
            }
            return Set;
        }
    }
}
