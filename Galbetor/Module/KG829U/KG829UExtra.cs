using Galbetor.Module.KG829U.Protocol.Layout;
using Galbetor.Module.KG829U.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using System;
using System.Collections.Generic;
using System.Windows;



namespace Galbetor.Module.KG829U {
    /// <summary>
    /// This KG829UExtra class provides naive helper methods and utilities for the KG829U device.
    /// </summary>
    public static class KG829UExtra {
        /// <summary>
        /// The KG829UExtra class contains a method called GetKG829UKeyboardLayout that takes a PrimitiveDevice as input
        /// and returns an integer representing the keyboard layout of a KG829U device. If the device layout cannot be
        /// detected, it displays an error message.
        /// </summary>
        /// <param name="PrimitiveDevice">PrimitiveDevice</param>
        /// <returns>
        /// An integer value representing the keyboard layout of a KG829U device. If the device cannot be detected or there
        /// is an error, it throws an exception.
        /// </returns>
        public static int GetKG829UKeyboardLayout(PrimitiveDevice device) {
            // Any exception while reading or converting "deviceMode" is caught here, so the user
            // sees the message before the caller gets an exception.
            try {
                return device.Extra["deviceMode"].ToObject<int>();
            } catch (Exception) {
                MessageBox.Show("Sorry! We cann't detect your KG829U device, please updating this Application.");
            }
            // Reached only after the message box, so the caller gets an exception instead of a
            // default layout.
            throw new NotImplementedException();
        }

        /// <summary>This method returns a layout aware-able device name for a PrimitiveDevice instance.</summary>
        /// <remarks>
        /// The name can help custom logics to deal with the device have different size when using different layout, such
        /// as profiles.
        /// </remarks>
        public static string GetLayoutAwareableName(PrimitiveDevice device) => $"KG829U_{GetKG829UKeyboardLayout(device)}";

        /// <summary>
        /// The function returns a layout-aware name for a keyboard device based on the keyboard's layout and an optional
        /// name parameter.
        /// </summary>
        /// <param name="PrimitiveDevice">PrimitiveDevice device - Represents a hardware keyboard connected to a computer.</param>
        /// <param name="[name]">
        /// A string parameter that represents the name of the keyboard layout. If not provided, the function will return only
        /// the keyboard layout name.
        /// </param>
        /// <returns>
        /// A string representing the name of a keyboard device with a specific layout. If the name is null, it returns the
        /// layout name plus the device's keyboard layout. Otherwise, it returns the layout plus the device's keyboard layout
        /// plus the given name.
        /// </returns>
        public static string GetKG829ULayoutAwareableName(PrimitiveDevice device, string name = null) {
            // For layout 0, a null name gives "KG829U_0" and the name "p1" gives "KG829U_0_p1".
            if (name == null) return $"KG829U_{GetKG829UKeyboardLayout(device)}";
            return $"KG829U_{GetKG829UKeyboardLayout(device)}_{name}";
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(PrimitiveDevice device) {
            var layout = GetKG829UKeyboardLayout(device);
            ISet<KeyPosition> rs = null;
            // Only layout 0 has a lighting matrix; any other mode returns null.
            if (layout == 0) {
                rs = US71LayoutLighting.KeyMatrix;
            }
            return rs;
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfAction(PrimitiveDevice device) {
            var layout = GetKG829UKeyboardLayout(device);
            ISet<KeyPosition> rs = null;
            // Only layout 0 is mapped; other modes return null.
            if (layout == 0) {
                rs = US71LayoutKeyboard.KeyMatrix;
            }
            return rs;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout(PrimitiveDevice device) {
            var layout = GetKG829UKeyboardLayout(device);
            IList<IKeyLayoutLocation> rs = null;
            // Only layout 0 is mapped, to the Standard71_JP locations; other modes return null.
            if (layout == 0) {
                rs = Standard71_JP.Locations;
            }
            return rs;
        }

        public static ISet<byte[]> GetAcceptPS2Set1Scancode(PrimitiveDevice device) {
            // A HashSet of byte arrays compares by reference, so equal scancodes from different
            // keys stay as separate entries.
            var rs = new HashSet<byte[]>();
            // Scancodes come from the lighting matrix, keeping only positions whose action is a
            // KBAction.
            foreach (var p in GetDeviceMatrixOfLighting(device)) {
                // is key
                if (p.KeyAction is KBAction action) rs.Add(action.Scancode);
            }
            return rs;
        }
    }
}
