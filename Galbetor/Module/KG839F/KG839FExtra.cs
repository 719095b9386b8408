/*
 * Maps a KG839F device to a layout number, then builds names and key tables from it.
 * GetKG839FKeyboardLayout yields the number, and both name builders embed it as "KG839F_{n}", with
 * an optional suffix. The matrix and logic-layout accessors return fixed static tables whatever
 * device they are given. GetAcceptPS2Set1Scancode walks the lighting matrix and collects the
 * scancode of each key whose action is a KBAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galbetor.Module.KG839F.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using Newtonsoft.Json.Linq;
using NLog;

namespace Galbetor.Module.KG839F
{
    public static class KG839FExtra
    {
        public static int GetKG839FKeyboardLayout(PrimitiveDevice device)
        {
            try
            {
                // A device path containing pid_10c7 skips the Extra lookup. Any other device needs
                // an integer deviceMode entry, and a missing or unconvertible entry falls through
                // to the catch.
                if (device.DevicePath.Contains("pid_10c7")) return 2;
                return device.Extra["deviceMode"].ToObject<int>();
            }
            catch (Exception)
            { System.Windows.MessageBox.Show("Sorry! We cann't detect your KG839F device, please updating this Application."); }
            // Reached only after the catch has shown its message, so callers get a
            // NotImplementedException instead of a layout number.
            throw new NotImplementedException();
        }

        public static string GetLayoutAwareableName(PrimitiveDevice device)
        {
            return $"KG839F_{GetKG839FKeyboardLayout(device)}";
        }

        public static string GetKG839FLayoutAwareableName(PrimitiveDevice device, string name = null)
        {
            // With name "x" and layout 2 the result is KG839F_2_x; a null name gives the same
            // string as GetLayoutAwareableName.
            if (name == null) return $"KG839F_{GetKG839FKeyboardLayout(device)}"; return $"KG839F_{GetKG839FKeyboardLayout(device)}_{name}";
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(this PrimitiveDevice device)
        {
            return US86LayoutLighting.KeyMatrix;
        }
        public static ISet<KeyPosition> GetDeviceMatrixOfAction(this PrimitiveDevice device)
        {
            return US86LayoutKeyboard.KeyMatrix;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout(this PrimitiveDevice device)
        {
            return Standard88_JP_838.Locations;
        }
        public static IList<IKeyLayoutLocation> GetLogicLayout_Light(this PrimitiveDevice device)
        {
            return Standard85_JP_838.Locations;
        }

        public static ISet<byte[]> GetAcceptPS2Set1Scancode(PrimitiveDevice device)
        {
            var s = new HashSet<byte[]>();
            foreach (var key in GetDeviceMatrixOfLighting(device))
                if (key.KeyAction is KBAction kb) s.Add(kb.Scancode);
            return s;
        }
    }
}
