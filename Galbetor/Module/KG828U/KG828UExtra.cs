/*
 * Reads the keyboard mode from the device's Extra JSON and maps it to layout data: lighting and
 * action key matrices, a logical location list and layout-aware names. Every lookup goes through
 * GetKG828UKeyboardLayout, which shows a message box and then throws InvalidOperationException
 * when "deviceMode" cannot be read as an int. Only mode 0 is mapped, so for other modes the three
 * matrix lookups return null. The scancode set is built from the lighting matrix.
 */
using Galbetor.Module.KG828U.Protocol;
using Galbetor.Module.KG828U.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using Galbetor.UI.KeyAction.Keyboard;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Galbetor.Module.KG828U
{
    public static class KG828UExtra
    {
        public static int GetKG828UKeyboardLayout(PrimitiveDevice device)
        {
            try
            {
                // Any exception from the lookup or the conversion, such as a missing key or a
                // non-integer value, is caught below.
                return device.Extra["deviceMode"].ToObject<int>();
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Sorry! We cann't detect your KG828U device, please updating this Application.");
            }
            // Reached only after the catch, so the caller gets an exception once the user has been
            // shown the message.
            throw new InvalidOperationException("The KG828U device mode could not be detected.");
        }
        public static string GetLayoutAwareableName(PrimitiveDevice device)
        {
            return $"KG828U_{GetKG828UKeyboardLayout(device)}";
        }
        /// <summary>
        /// Example: mode 0 with name "fn" gives "KG828U_0_fn"; with no name it gives "KG828U_0",
        /// the same as GetLayoutAwareableName.
        /// </summary>
        public static string GetKG828ULayoutAwareableName(PrimitiveDevice device, string name=null)
        {
            if (name == null)
            {
                return $"KG828U_{GetKG828UKeyboardLayout(device)}";
            }
            else
            {
                return $"KG828U_{GetKG828UKeyboardLayout(device)}_{name}";
            }
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(PrimitiveDevice device)
        {
            var layout = GetKG828UKeyboardLayout(device);
            ISet<KeyPosition> matrix = null;
            switch (layout)
            {
                // Mode 0 selects the US 87-key lighting matrix; any other mode leaves matrix null.
                case 0:
                    matrix = US87LayoutLighting.KeyMatrix;
                    break;
            }
            return matrix;
        }
        public static ISet<KeyPosition> GetDeviceMatrixOfAction(PrimitiveDevice device)
        {
            var layout = GetKG828UKeyboardLayout(device);
            ISet<KeyPosition> matrix = null;
            switch (layout)
            {
                case 0:
                    matrix = US87LayoutKeyboard.KeyMatrix;
                    break;
            }
            return matrix;
        }
        public static IList<IKeyLayoutLocation> GetLogicLayout(PrimitiveDevice device)
        {
            var layout = GetKG828UKeyboardLayout(device);
            IList<IKeyLayoutLocation> matrix = null;
            switch (layout)
            {
                case 0:
                    matrix = Standard87_JP.Locations;
                    break;
            }
            return matrix;
        }
        public static ISet<byte[]> GetAcceptPS2Set1Scancode(PrimitiveDevice device)
        {
            // Only keys whose action is a KBAction contribute a scancode; keys with other actions
            // are skipped.
            ISet<byte[]> scancode = new HashSet<byte[]>();
            foreach (var key in GetDeviceMatrixOfLighting(device))
            {
                if (key.KeyAction is KBAction kb)
                {
                    scancode.Add(kb.Scancode);
                }
            }
            return scancode;
        }
    }
}
