/*
 * Extension methods on PrimitiveDevice read the device's layout mode from its Extra data and use
 * it to build storage names and to pick the key matrices and logical layout for that mode. Every
 * method goes through GetKG829URJPKeyboardLayout, so each one shows an error dialog and throws
 * when the mode can't be read. Only mode 0 is mapped to tables; other modes yield null. The
 * accepted scancodes are derived from the lighting matrix.
 */
using NLog;
using System;
using System.Collections.Generic;
using Galbetor.Module.KG829URJP.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using System.Windows;

namespace Galbetor.Module.KG829URJP
{
    /// <summary>
    /// 提供所有跟KG829URJP设备相关的方法的集合，下设方法皆为静态方法
    /// </summary>
    public static class KG829URJPExtra
    {
        /// <summary>
        /// 获取当前连接KG829URJP设备的键盘配列（主要是用来确定 layoutAware）
        /// </summary>
        public static int GetKG829URJPKeyboardLayout(this PrimitiveDevice device)
        {
            // The mode is read again on every call. Any failure in the lookup or the conversion
            // lands in the catch, shows a dialog, then falls through to the throw below, so no
            // default mode is ever returned.
            try
            {
                return device.Extra["deviceMode"].ToObject<int>();
            }
            catch(Exception)
            {
                MessageBox.Show("Sorry! We cann't detect your KG829URJP device, please updating this Application.");
            }
            throw new InvalidOperationException("KG829URJP device not connected");
        }

        public static string GetLayoutAwareableName(this PrimitiveDevice device)
        {
            // Gives the same result as GetKG829URJPLayoutAwareableName without a name, e.g. mode 0
            // gives "KG829URJP_0".
            return $"KG829URJP_{KG829URJPExtra.GetKG829URJPKeyboardLayout(device)}";
        }

        /// <summary>
        /// 获取 SaveRepository 的名称 （已适配，取决于当前连接的是哪一个layout）
        /// </summary>
        public static string GetKG829URJPLayoutAwareableName(this PrimitiveDevice device, string name = null)
        {
            // With mode 0 and name "Game" the result is "KG829URJP_0_Game"; a null name drops the
            // suffix.
            if(name == null)
            {
                return $"KG829URJP_{KG829URJPExtra.GetKG829URJPKeyboardLayout(device)}";
            }else
            {
                return $"KG829URJP_{KG829URJPExtra.GetKG829URJPKeyboardLayout(device)}_{name}";
            }
        }

        /// <summary>
        /// 获取KG829URJP设备支持发光的所有键 (已适配，取决于当前连接的是哪一个layout) 
        /// </summary>
        public static ISet<KeyPosition> GetDeviceMatrixOfLighting(this PrimitiveDevice device)
        {
            int layout = GetKG829URJPKeyboardLayout(device);
           
            ISet<KeyPosition> deviceMatrix = null;
            // Only mode 0 is mapped; any other mode leaves the result null, and callers receive
            // that null as is.
            if (layout == 0)
                deviceMatrix = US71LayoutLighting.KeyMatrix;
             

            return deviceMatrix;
        }

        public static ISet<KeyPosition> GetDeviceMatrixOfAction(this PrimitiveDevice device)
        {
            int layout = GetKG829URJPKeyboardLayout(device);

            ISet<KeyPosition> deviceMatrix = null;
            // Mirrors the lighting lookup but returns the action matrix for mode 0, otherwise
            // null.
            if (layout == 0)
                deviceMatrix = US71LayoutKeyboard.KeyMatrix;
            

            return deviceMatrix;
        }
         
        /// <summary>
        /// 获取KG829URJP设备的逻辑布局，注: 因KG829URJP是自定义布局，不必区分操作系统 (已适配，取决于当前连接的是哪一个layout)
        /// </summary>
        public static IList<IKeyLayoutLocation> GetLogicLayout(this PrimitiveDevice device)
        {
            int layout = GetKG829URJPKeyboardLayout(device);

            IList<IKeyLayoutLocation> logicLayout = null;
            // Mode 0 maps to the Standard71_JP locations; other modes return null.
            if (layout == 0)
                logicLayout = Standard71_JP.Locations;
           
            return logicLayout;
        }

        public static ISet<byte[]> GetAcceptPS2Set1Scancode(this PrimitiveDevice device)
        {
            // HashSet<byte[]> compares arrays by reference, so only the same array instance is
            // deduplicated, not arrays with equal bytes.
            ISet<byte[]> acceptPS2Set1Scancode = new HashSet<byte[]>();
            ISet<KeyPosition> allLightKey = GetDeviceMatrixOfLighting(device);
            foreach (KeyPosition pos in allLightKey)
            {
                // Only keys that light and carry a KBAction contribute a scancode; all other keys
                // are skipped.
                if (pos.KeyAction is KBAction kbAction)
                {
                    acceptPS2Set1Scancode.Add(kbAction.Scancode);
                }
            }
            return acceptPS2Set1Scancode;
        }
    }
}
