/*
 * Turns the KG828UR device's "deviceMode" value into a layout name and into key tables for
 * lighting, key actions and on-screen layout. Every other method here calls
 * GetKG828URKeyboardLayout first. Only mode 0, the US 87-key layout, gives tables; any other mode
 * gives null. GetAcceptPS2Set1Scancode builds its result from the lighting table.
 */
using Galbetor.UI.KeyLayout;
using Galbetor.Module.KG828UR.Protocol.Layout.Mutation;
using Galbetor.Service;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Galbetor.Module.KG828UR
{
    public static class KG828URExtra
    {
        public static int GetKG828URKeyboardLayout(PrimitiveDevice device)
        {
            try
            {
                // Any exception thrown while reading or converting the value falls into the catch
                // below.
                return device.Extra["deviceMode"].ToObject<int>();
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Sorry! We cann't detect your KG828UR device, please updating this Application.");
            }
            // This is reached only after the catch. The message box blocks until it is closed, and
            // then callers still get this exception.
            throw new NotSupportedException("The KG828UR device mode could not be detected.");
        }

        public static string GetLayoutAwareableName(PrimitiveDevice device)
        {
            // For example, mode 0 gives "KG828UR_0".
            return String.Format("KG828UR_{0}", GetKG828URKeyboardLayout(device));
        }

        public static string GetKG828URLayoutAwareableName(PrimitiveDevice device, string name = null)
        {
            if (name == null)
            {
                return String.Format("KG828UR_{0}", GetKG828URKeyboardLayout(device));
            }
            else
            {
                // For example, mode 0 with the name "Macro" gives "KG828UR_0_Macro".
                return String.Format("KG828UR_{0}_{1}", GetKG828URKeyboardLayout(device), name);
            }
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(PrimitiveDevice device)
        {
            var layoutOption = GetKG828URKeyboardLayout(device);

            ISet<KeyPosition> ret = null;

            // Only mode 0 has a table, so callers get null for every other mode.
            if (layoutOption == 0)
            {
                ret = US87LayoutLighting.KeyMatrix;
            }

            return ret;
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfAction(PrimitiveDevice device)
        {
            var layoutOption = GetKG828URKeyboardLayout(device);

            ISet<KeyPosition> ret = null;

            if (layoutOption == 0)
            {
                ret = US87LayoutKeyboard.KeyMatrix;
            }
            return ret;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout(PrimitiveDevice device)
        {
            var layoutOption = GetKG828URKeyboardLayout(device);

            IList<IKeyLayoutLocation> ret = null;

            if (layoutOption == 0)
            {
                ret = UI.KeyLayout.Mutation.Standard87.Locations;
            }

            return ret;
        }

        public static ISet<byte[]> GetAcceptPS2Set1Scancode(PrimitiveDevice device)
        {
            // A HashSet of byte[] compares arrays by reference, so two equal scancodes held in
            // separate arrays both stay in the set.
            var ret = new HashSet<byte[]>();
            var deviceMatrix = KG828URExtra.GetDeviceMatrixOfLighting(device);

            foreach (var item in deviceMatrix)
            {
                // Only keys whose action is a KBAction add a scancode; all other keys are skipped.
                if (item.KeyAction is UI.KeyAction.Keyboard.KBAction kbAction)
                {
                    ret.Add(kbAction.Scancode);
                }
            }
            return ret;
        }
    }
}
