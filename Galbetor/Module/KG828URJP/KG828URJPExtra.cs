/*
 * Reads the KG828URJP device mode from the device's extra data and uses it to choose a name, key
 * matrices and a logical key layout for the device. Every helper reads the mode first through the
 * mode reader, which shows a message box and then throws when the mode can't be read. Only mode 0
 * is mapped to tables; for any other mode the matrix and layout helpers return null. The scancode
 * helper builds on the lighting matrix.
 */
using System;
using System.Collections.Generic;
using Galbetor.Module.KG828URJP.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;

namespace Galbetor.Module.KG828URJP
{
    public static class KG828URJPExtra
    {
        /// <summary>
        /// Converts the "deviceMode" entry to an int; a missing or unconvertible entry lands in the
        /// catch, whose message box blocks until dismissed before the InvalidOperationException is
        /// thrown, so callers never get a default mode.
        /// </summary>
        public static int GetKG828URJPKeyboardLayout(PrimitiveDevice device)
        {
            try {
                return device.Extra["deviceMode"].ToObject<Int32>();
            }
            catch (Exception){
                System.Windows.MessageBox.Show("Sorry! We cann't detect your KG828URJP device, please updating this Application.");
            }
            throw new InvalidOperationException("The device mode of the KG828URJP device could not be detected.");
        }

        public static string GetLayoutAwareableName(PrimitiveDevice device)
        {
            int deviceMode = GetKG828URJPKeyboardLayout(device);
            return $"KG828URJP_{deviceMode}";
        }

        /// <summary>
        /// With mode 0 and name "Fn" this gives "KG828URJP_0_Fn"; with a null name it gives the
        /// same text as GetLayoutAwareableName.
        /// </summary>
        public static string GetKG828URJPLayoutAwareableName(PrimitiveDevice device, string name = null)
        {
            if (name == null) {
                int deviceMode = GetKG828URJPKeyboardLayout(device);
                return $"KG828URJP_{deviceMode}";
            }
            else {
                int deviceMode = GetKG828URJPKeyboardLayout(device);
                return $"KG828URJP_{deviceMode}_{name}";
            }
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(PrimitiveDevice device)
        {
            var deviceMode = GetKG828URJPKeyboardLayout(device);
            ISet<KeyPosition> matrix = null;

            if(deviceMode == 0) {
                matrix = US87LayoutLighting.KeyMatrix;
            }
            return matrix;
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfAction(PrimitiveDevice device)
        {
            var deviceMode = GetKG828URJPKeyboardLayout(device);
            ISet<KeyPosition> matrix = null;

            if(deviceMode == 0) {
                matrix = US87LayoutKeyboard.KeyMatrix;
            }
            return matrix;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout(PrimitiveDevice device)
        {
            var deviceMode = GetKG828URJPKeyboardLayout(device);
            IList<IKeyLayoutLocation> keyLayout = null;

            if(deviceMode == 0) {
                keyLayout = Standard87_JP.Locations;
            }
            return keyLayout;
        }

        public static ISet<byte[]> GetAcceptPS2Set1Scancode(PrimitiveDevice device)
        {
            var acceptSet1Set = new HashSet<byte[]>();
            var matrix = GetDeviceMatrixOfLighting(device);
            // Keys whose action is not a KBAction add no scancode.
            foreach (var kp in matrix) {
                var ka = kp.KeyAction as KBAction;
                if (ka != null) {
                    acceptSet1Set.Add(ka.Scancode);
                }
            }
            return acceptSet1Set;
        }
    }
}
