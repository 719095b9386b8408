/*
 * Maps a KG837URJP device to a numeric layout mode. From that mode it picks the device's key
 * matrices and logical layouts, and builds layout-qualified names and the set of accepted
 * scancodes. Each lookup detects the mode again rather than caching it. Modes 0 and 2 select the
 * same tables, and any other mode yields null.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using Galbetor.Module.KG837URJP.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;

namespace Galbetor.Module.KG837URJP
{
    public static class KG837URJPExtra
    {
        /// <summary>
        /// Returns the layout mode: 2 when the device path contains "pid_10c2", otherwise the
        /// integer stored under "deviceMode" in the device's Extra data.
        /// </summary>
        public static int GetKG837URJPKeyboardLayout(PrimitiveDevice device)
        {
            try
            {
                var str = device.DevicePath;

                if (str.Contains("pid_10c2"))
                {
                    return 2;
                }

                return device.Extra["deviceMode"].ToObject<int>();
            }catch(Exception ex)
            {
                // If reading the path or the mode throws, the user sees a message and the method
                // then ends in the exception below instead of returning.
                MessageBox.Show("Sorry! We cann't detect your KG837URJP device, please updating this Application.");
            }

            throw new InvalidOperationException("The KG837URJP keyboard layout could not be detected.");
        }

        public static string GetLayoutAwareableName(PrimitiveDevice device)
        {
            return $"KG837URJP_{GetKG837URJPKeyboardLayout(device)}";
        }

        /// <summary>
        /// For example, mode 2 gives "KG837URJP_2" with no name and "KG837URJP_2_Fn" with the name
        /// "Fn".
        /// </summary>
        public static string GetKG837URJPLayoutAwareableName(PrimitiveDevice device, string name = null)
        {
            if (name == null)
                return $"KG837URJP_{GetKG837URJPKeyboardLayout(device)}";
            return $"KG837URJP_{GetKG837URJPKeyboardLayout(device)}_{name}";
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(this PrimitiveDevice device)
        {
            var assetName = GetKG837URJPKeyboardLayout(device);

            ISet<KeyPosition> result = null;

            // Modes 0 and 2 share the US86 lighting matrix; other modes leave the result null.
            if (assetName == 0
                || assetName == 2)
                result = US86LayoutLighting.KeyMatrix;

            return result;
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfAction(this PrimitiveDevice device)
        {
            var assetName = GetKG837URJPKeyboardLayout(device);

            ISet<KeyPosition> result = null;
            if (assetName == 0
                || assetName == 2)
                result = US86LayoutKeyboard.KeyMatrix;
           
            return result;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout(PrimitiveDevice device)
        {
            var assetName = GetKG837URJPKeyboardLayout(device);

            IList<IKeyLayoutLocation> result = null;

            // The action-side logical layout uses the 89-key table, while the lighting variant
            // below uses the 86-key table.
            if (assetName == 0 || assetName == 2)
                result = Standard89_JP_837.Locations;

            return result;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout_Light(PrimitiveDevice device)
        {
            var assetName = GetKG837URJPKeyboardLayout(device);

            IList<IKeyLayoutLocation> result = null;

            if (assetName == 0 || assetName == 2)
                result = Standard86_JP_837.Locations;

            return result;
        }

        public static ISet<byte[]> GetAcceptPS2Set1Scancode(PrimitiveDevice device)
        {
            // The set compares byte arrays by reference, so it keeps distinct array instances even
            // when their contents match.
            var set = new HashSet<byte[]>();
            foreach (var item in GetDeviceMatrixOfLighting(device))
            {
                // Only positions whose action is a keyboard action add a scancode.
                if (item.KeyAction is KBAction kb)
                {
                    set.Add(kb.Scancode);
                }
            }

            return set;
        }
    }
}
