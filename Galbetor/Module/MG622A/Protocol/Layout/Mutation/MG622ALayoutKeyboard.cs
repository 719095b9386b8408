/*
 * Lists the fixed positions of the MG622A's mouse controls and finds the position that belongs to
 * a given mouse action. KeyMatrix holds one KeyPosition per control, built from two integers and
 * the action. Three entries (scroll up, scroll down and Stealth) have -1 as their first integer.
 * GetDefaultPosition matches only MouseButtonAction inputs against this set and returns null for
 * everything else.
 */
using System.Collections.Generic;
using System.Linq;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.MG622A.Protocol.Layout.Mutation {
    public class MG622ALayoutKeyboard {
        /// <summary>
        /// Lookups scan this set linearly and compare actions with Equals, so each action should
        /// appear only once; with duplicates, the HashSet's enumeration order would decide which
        /// entry is returned.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>() {
            new KeyPosition(0, 0, new MouseButtonAction(System.Windows.Input.MouseButton.Left)),
            new KeyPosition(1, 1, new MouseButtonAction(System.Windows.Input.MouseButton.Right)),
            new KeyPosition(2, 2, new MouseButtonAction(System.Windows.Input.MouseButton.Middle)),
            new KeyPosition(-1, 3, new MouseButtonAction(MouseButtonAction.ScrollUp)),
            new KeyPosition(-1, 4, new MouseButtonAction(MouseButtonAction.ScrollDown)),
            new KeyPosition(3, 6, new MouseButtonAction(System.Windows.Input.MouseButton.XButton1)),
            new KeyPosition(4, 5, new MouseButtonAction(System.Windows.Input.MouseButton.XButton2)),
            new KeyPosition(5, 7, new MouseButtonAction(MouseButtonAction.LightingNoOff)),
            new KeyPosition(6, 8, new MouseButtonAction(MouseButtonAction.LightingSwitch)),
            new KeyPosition(7, 9, new MouseButtonAction(MouseButtonAction.DPISwitch)),
            new KeyPosition(-1, 10, new MouseButtonAction(MouseButtonAction.Stealth)),
        };

        public static KeyPosition GetDefaultPosition(IBareButtonAction bare_action) {
            MouseButtonAction ma;

            // The as-cast yields null both for a null argument and for any action that is not a
            // MouseButtonAction, so both cases fall through to the null return.
            if ((ma = bare_action as MouseButtonAction) != null) {
                var match = KeyMatrix.FirstOrDefault(o =>
                    (o.KeyAction is MouseButtonAction) && (o.KeyAction as MouseButtonAction).Equals(ma));
                if (match != null) {
                    return match;
                }
            }


            return null;
        }
    }
}
