/*
 * Holds a fixed set of mouse key positions and looks up the entry for a given action. Each
 * position pairs two numbers with a mouse button action. A caller passes an action and gets back
 * the shared KeyPosition instance from the set. It gets null when the action is not a
 * MouseButtonAction or no entry matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.MG647A.Protocol.Layout.Mutation {
    public class MG647ALayoutKeyboard {

        /// <summary>
        /// Eleven entries. Scroll up, scroll down and Stealth carry -1 as their first number, while
        /// the others use 0 to 7.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>() {
            new KeyPosition(0, 0, new MouseButtonAction(MouseButton.Left)),
            new KeyPosition(1, 1, new MouseButtonAction(MouseButton.Right)),
            new KeyPosition(2, 2, new MouseButtonAction(MouseButton.Middle)),
            new KeyPosition(-1, 3, new MouseButtonAction(MouseButtonAction.ScrollUp)),
            new KeyPosition(-1, 4, new MouseButtonAction(MouseButtonAction.ScrollDown)),
            new KeyPosition(3, 6, new MouseButtonAction(MouseButton.XButton1)),  // XButton1 后退
            new KeyPosition(4, 5, new MouseButtonAction(MouseButton.XButton2)),
            new KeyPosition(5, 7, new MouseButtonAction(MouseButtonAction.LightingNoOff)),
            new KeyPosition(6, 8, new MouseButtonAction(MouseButtonAction.LightingSwitch)),
            new KeyPosition(7, 9, new MouseButtonAction(MouseButtonAction.DPISwitch)),
            new KeyPosition(-1, 10, new MouseButtonAction(MouseButtonAction.Stealth)),
        };

        /// <summary>
        /// Scans KeyMatrix with FirstOrDefault and compares actions through
        /// MouseButtonAction.Equals rather than a reference check. A keyboard action or any other
        /// action type skips the scan and returns null.
        /// </summary>
        public static KeyPosition GetDefaultPosition(IBareButtonAction bare_action) {
            if (bare_action is MouseButtonAction b_action) {
                var iitem = KeyMatrix.FirstOrDefault(o => o.KeyAction is MouseButtonAction a
                    && a.Equals(b_action));
                if (iitem != null) {
                    return iitem;
                }
            }
            return null;
        }
    }
}
