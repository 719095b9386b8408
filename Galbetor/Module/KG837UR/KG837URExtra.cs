/*
 * Works out which layout number a KG837UR device reports and uses it to pick key matrices, logical
 * layouts and layout-based names. Every method here starts from GetKG837URKeyboardLayout, so if
 * the layout can't be read, each of them shows a message and then throws. Only layouts 0 and 2 map
 * to data, and any other number yields null.
 */
using System.Collections.Generic;
using System.Windows;
using Galbetor.Service;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;

namespace Galbetor.Module.KG837UR
{
    using Protocol.Layout.Mutation;

    public static class KG837URExtra
    {
        public static int GetKG837URKeyboardLayout(PrimitiveDevice device)
        {
            try
            {
                // A device path containing pid_10c4 is fixed to layout 2 without reading the
                // device's extra data.
                if (device.DevicePath.Contains("pid_10c4"))
                {
                    return 2;
                }
                else
                {
                    // Otherwise the layout comes from the deviceMode entry. A missing entry, or
                    // one that can't convert to int, throws into the catch.
                    return device.Extra["deviceMode"].ToObject<int>();
                }
            }
            catch (System.Exception)
            {
                MessageBox.Show("Sorry! We cann't detect your KG837UR device, please updating this Application.");
            }
            // Reached only through the catch, since both branches of the try return, so the caller
            // gets this exception after the message.
            throw new System.InvalidOperationException("The KG837UR keyboard layout could not be detected.");
        }

        public static string GetLayoutAwareableName(PrimitiveDevice device)
        {
            // Layout 2 gives KG837UR_2.
            return $"KG837UR_{GetKG837URKeyboardLayout(device):D}";
        }

        public static string GetKG837URLayoutAwareableName(PrimitiveDevice device, string name = null)
        {
            // With no name this matches GetLayoutAwareableName; with name Fn and layout 2 it gives
            // KG837UR_2_Fn.
            if (name == null)
            {
                return $"KG837UR_{GetKG837URKeyboardLayout(device):D}";
            }
            return $"KG837UR_{GetKG837URKeyboardLayout(device):D}_{name}";
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(PrimitiveDevice device)
        {
            int keyboardLayout = GetKG837URKeyboardLayout(device);

            ISet<KeyPosition> keyMatrix = null;
            // Layouts 0 and 2 share US86LayoutLighting's matrix, and any other value leaves it
            // null.
            if (keyboardLayout == 0 || keyboardLayout == 2)
            {
                keyMatrix = US86LayoutLighting.KeyMatrix;
            }

            return keyMatrix;
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfAction(PrimitiveDevice device)
        {
            int keyboardLayout = GetKG837URKeyboardLayout(device);

            ISet<KeyPosition> keyMatrix = null;
            if (keyboardLayout == 0 || keyboardLayout == 2)
            {
                keyMatrix = US86LayoutKeyboard.KeyMatrix;
            }

            return keyMatrix;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout(PrimitiveDevice device)
        {
            int keyboardLayout = GetKG837URKeyboardLayout(device);

            IList<IKeyLayoutLocation> LogicLayout = null;
            if (keyboardLayout == 0 || keyboardLayout == 2)
            {
                LogicLayout = Standard87_ur_837.Locations;
            }

            return LogicLayout;
        }

        /// <summary>
        /// Uses the same layout check as GetLogicLayout but returns Standard84_ur_837 locations
        /// instead of Standard87_ur_837.
        /// </summary>
        public static IList<IKeyLayoutLocation> GetLogicLayout_Light(PrimitiveDevice device)
        {
            int keyboardLayout = GetKG837URKeyboardLayout(device);

            IList<IKeyLayoutLocation> LogicLayout = null;
            if (keyboardLayout == 0 || keyboardLayout == 2)
            {
                LogicLayout = Standard84_ur_837.Locations;
            }

            return LogicLayout;
        }

        public static ISet<byte[]> GetAcceptPS2Set1Scancode(PrimitiveDevice device)
        {
            HashSet<byte[]> acceptCode = new HashSet<byte[]>();

            // Scancodes come from the lighting matrix, not the action matrix, and keys without a
            // KBAction add nothing.
            foreach (var keyPosition in GetDeviceMatrixOfLighting(device))
            {
                if (keyPosition.KeyAction is KBAction kbAction)
                {

                    // The HashSet compares byte arrays by reference, so equal scancodes from
                    // different keys are all kept.
                    acceptCode.Add(kbAction.Scancode);

                }
            }
            return acceptCode;
        }
    }
}
