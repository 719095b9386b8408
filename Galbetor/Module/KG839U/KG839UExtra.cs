/*
 * Works out a KG839U device's layout mode and uses it to pick the key matrices, location lists and
 * name strings for that device. Each method calls GetKG839UKeyboardLayout, which reads the device
 * again on every call. Modes 0 and 2 share the same US86 and Standard tables, and any other mode
 * returns null. GetAcceptPS2Set1Scancode builds on the lighting matrix.
 */
using System;
using System.Collections.Generic;
using Galbetor.Module.KG839U.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using Newtonsoft.Json.Linq;

namespace Galbetor.Module.KG839U
{
    public static class KG839UExtra
    {


        /// <summary>
        /// A device path containing "pid_10c7" returns mode 2 without reading Extra; otherwise the
        /// mode comes from the "deviceMode" entry.
        /// </summary>
        public static int GetKG839UKeyboardLayout(PrimitiveDevice device)
        {
            try
            {
                if (device.DevicePath.Contains("pid_10c7"))
                {
                    return 2; //KG839U_2
                }
                return device.Extra["deviceMode"].ToObject<int>();
            }
            catch (Exception)
            {
                // If reading the mode fails, for example because "deviceMode" is missing, a
                // message box is shown and then the throw below runs, so callers never get a
                // default mode.
                System.Windows.MessageBox.Show("Sorry! We cann't detect your KG839U device, please updating this Application.");
            }
            throw new InvalidOperationException("Unable to detect the keyboard layout.");
        }

        public static string GetLayoutAwareableName(PrimitiveDevice device)
        {
            return $"KG839U_{GetKG839UKeyboardLayout(device)}";
        }

        /// <summary>
        /// For name "Fn" on a mode 2 device this returns "KG839U_2_Fn"; a null name gives the same
        /// result as GetLayoutAwareableName.
        /// </summary>
        public static string GetKG839ULayoutAwareableName(PrimitiveDevice device, string name = null)
        {
            if (name != null) return $"KG839U_{GetKG839UKeyboardLayout(device)}_{name}";

            return $"KG839U_{GetKG839UKeyboardLayout(device)}";
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(PrimitiveDevice device)
        {
          
        switch (GetKG839UKeyboardLayout(device))
            {
                case 0:
                case 2:
                    return US86LayoutLighting.KeyMatrix;
            }
            return null;
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfAction(PrimitiveDevice device)
        {

            switch (GetKG839UKeyboardLayout(device))
            {
                case 0:
                case 2:
                    return US86LayoutKeyboard.KeyMatrix;
            }
            return null;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout(PrimitiveDevice device)
        {
          

            switch (GetKG839UKeyboardLayout(device))
            {
                case 0:
                case 2:
                    return Standard89_JP_837.Locations;
            }
            return null;
        }

        public static IList<IKeyLayoutLocation> GetLogicLayout_Light(PrimitiveDevice device)
        {            

            switch (GetKG839UKeyboardLayout(device))
            {
                case 0:
                case 2:
                    return Standard86_JP_837.Locations;
            }
            return null;
        }

        /// <summary>
        /// Walks the lighting matrix, not the action matrix, and keeps the scancode of each key
        /// whose action is a KBAction.
        /// </summary>
        public static ISet<byte[]> GetAcceptPS2Set1Scancode(PrimitiveDevice device)
        {
            var set = new HashSet<byte[]>();
            foreach (var keyPosition in GetDeviceMatrixOfLighting(device))
            {
                if (keyPosition.KeyAction is KBAction kba)//There is type Mouse, so need to judge KB type.
                {
                    set.Add(kba.Scancode);
                }
            }
            return set;
        }
    }
}
