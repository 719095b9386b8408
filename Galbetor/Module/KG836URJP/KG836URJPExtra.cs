/*
 * Maps a KG836URJP device to a layout number, and from that number to key matrices, logical key
 * locations, name strings and a set of accepted scancodes. Every other method starts by calling
 * GetKG836URJPKeyboardLayout, so each call repeats the device lookup and passes on its exception.
 * Layouts 0 and 2 share the same US71 and Standard71_JP_836 tables, and any other layout number
 * gives null.
 */
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System;
using System.Collections.Generic;
using Galbetor.Service;
using Galbetor.Module.KG836URJP.Protocol.Layout.Mutation;
using Galbetor.UI.KeyLayout.Mutation;
using System.Windows;

namespace Galbetor.Module.KG836URJP
{
    public static class KG836URJPExtra
    {
        /// <summary>
        /// A device path containing "pid_10be" returns 2 without reading Extra. Otherwise the
        /// "deviceMode" entry is converted to int. Any exception, such as a missing entry, a failed
        /// conversion or a null device, shows a message box and then throws, so callers never get a
        /// fallback value.
        /// </summary>
        public static int GetKG836URJPKeyboardLayout(PrimitiveDevice device)
        {
            try
            {
                if (device.DevicePath.Contains("pid_10be"))
                    return 2;
                else
                    return device.Extra["deviceMode"].ToObject<int>();
            }
            catch (Exception)
            {
                MessageBox.Show(
                "Sorry! We cann't detect your KG836URJP device, please updating this Application.");
                throw new NotImplementedException();
            }
        }

        public static string GetLayoutAwareableName(PrimitiveDevice device)
        {
            return $"KG836URJP_{GetKG836URJPKeyboardLayout(device)}";
        }

        /// <summary>
        /// With layout 2 and name "Fn" this gives "KG836URJP_2_Fn". A null name gives the same
        /// string as GetLayoutAwareableName.
        /// </summary>
        public static string GetKG836URJPLayoutAwareableName(PrimitiveDevice device, string name = null)
        {
            var layoutName = GetKG836URJPKeyboardLayout(device);
            if (name == null)
                return $"KG836URJP_{layoutName}";
            return $"KG836URJP_{layoutName}_{name}";
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(PrimitiveDevice device)
        {
            int layout = GetKG836URJPKeyboardLayout(device);
            // For a layout other than 0 or 2 this returns null.
            ISet<KeyPosition> collection = (layout == 0 || layout == 2) ? US71LayoutLighting.KeyMatrix : null;
            return collection;
        }
        public static ISet<KeyPosition> GetDeviceMatrixOfAction(PrimitiveDevice device)
        {
            int layout = GetKG836URJPKeyboardLayout(device);
            ISet<KeyPosition> collection = (layout == 0 || layout == 2) ? US71LayoutKeyboard.KeyMatrix : null;
            return collection;
        }
        public static IList<IKeyLayoutLocation> GetLogicLayout(this PrimitiveDevice device)
        {
            int layout = GetKG836URJPKeyboardLayout(device);
            IList<IKeyLayoutLocation> collection = (layout == 0 || layout == 2) ? Standard71_JP_836.Locations : null;
            return collection;
        }

        public static ISet<byte[]> GetAcceptPS2Set1Scancode(PrimitiveDevice device)
        {
            HashSet<byte[]> scancodes = new HashSet<byte[]>();
            var lightingMatrix = GetDeviceMatrixOfLighting(device);
            foreach (var item in lightingMatrix)
            {
                // Only keys whose action is a KBAction add a scancode, and other keys are skipped.
                if (item.KeyAction is KBAction action)
                    scancodes.Add(action.Scancode);
            }
            return scancodes;
        }
    }
}
