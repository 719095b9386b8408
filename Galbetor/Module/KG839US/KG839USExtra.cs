/*
 * Extension methods that work out a KG839US device's layout mode and return the matching key
 * matrices, logical layouts, layout-keyed names and scancodes. Each getter starts from
 * GetKG839USKeyboardLayout, which reads the mode from the device path or the device's extra data.
 * Only the KB839US and KB839US_JP modes map to tables; any other mode yields null. Scancodes are
 * gathered from the lighting matrix.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Galbetor.Module.KG839US.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;

namespace Galbetor.Module.KG839US
{
    public static class KG839USExtra
    {
        public static int GetKG839USKeyboardLayout(this PrimitiveDevice device)
        {
            try
            {
                // A path containing this substring is reported as the JP layout without reading
                // the extra data; otherwise the stored deviceMode value is converted to int.
                if (device.DevicePath.Contains("pid_10cf"))
                    return (int)KeyboardLayout.KB839US_JP;
                return device.Extra["deviceMode"].ToObject<int>();
            }
            catch (System.Exception)
            {
                // A missing key or an unconvertible value ends up here: the user sees a message,
                // then the original exception is rethrown, so callers still fail.
                MessageBox.Show("Sorry! We cann't detect your KG839US device, please updating this Application.");
                throw;
            }
        }

        public static string GetLayoutAwareableName(this PrimitiveDevice device)
        {
            return $"KG839US_{device.GetKG839USKeyboardLayout()}";
        }

        /// <summary>
        /// With a null name this gives the same string as GetLayoutAwareableName; otherwise the
        /// name is appended, so mode 2 and name "Fn" give "KG839US_2_Fn".
        /// </summary>
        public static string GetKG839USLayoutAwareableName(this PrimitiveDevice device, string name = null)
        {
            if (name == null)
                return $"KG839US_{device.GetKG839USKeyboardLayout()}";
            return $"KG839US_{device.GetKG839USKeyboardLayout()}_{name}";
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(this PrimitiveDevice device)
        {
            int deviceMode = device.GetKG839USKeyboardLayout();

            ISet<KeyPosition> matrixOfLighting = null;
            if (deviceMode == (int) KeyboardLayout.KB839US || deviceMode == (int) KeyboardLayout.KB839US_JP)
                matrixOfLighting = US86LayoutLighting.KeyMatrix;
            return matrixOfLighting;
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfAction(this PrimitiveDevice device)
        {
            int deviceMode = device.GetKG839USKeyboardLayout();

            ISet<KeyPosition> matrixOfAction = null;
            if (deviceMode == (int) KeyboardLayout.KB839US || deviceMode == (int) KeyboardLayout.KB839US_JP)
                matrixOfAction = US86LayoutKeyboard.KeyMatrix;
            return matrixOfAction;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout(this PrimitiveDevice device)
        {
            int deviceMode = device.GetKG839USKeyboardLayout();

            IList<IKeyLayoutLocation> layout = null;
            if (deviceMode == (int) KeyboardLayout.KB839US || deviceMode == (int) KeyboardLayout.KB839US_JP)
                layout =Standard87_ur_837.Locations;
            return layout;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout_Light(this PrimitiveDevice device)
        {
            int deviceMode = device.GetKG839USKeyboardLayout();

            IList<IKeyLayoutLocation> layout = null;
            // Uses the same mode check as GetLogicLayout but returns the Standard84 locations used
            // for lighting.
            if (deviceMode == (int) KeyboardLayout.KB839US || deviceMode == (int) KeyboardLayout.KB839US_JP)
                layout = Standard84_ur_837.Locations;
            return layout;
        }

        public static ISet<byte[]> GetAcceptPS2Set1Scancode(this PrimitiveDevice device)
        {
            // A default HashSet compares byte arrays by reference, so equal scancodes held in
            // separate arrays are both kept.
            var result = new HashSet<byte[]>();
            foreach (var each in GetDeviceMatrixOfLighting(device))
            {
                // Only positions whose action is a KBAction add a scancode; the rest are skipped.
                if (each.KeyAction is KBAction action)
                {
                    result.Add(action.Scancode);
                }
            }
            return result;
        }

    }
}
