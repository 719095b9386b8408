/*
 * Lists the mouse's built-in buttons as key positions and finds the default position for a given
 * action. KeyMatrix is one shared static set. GetDefaultPosition scans it for the entry whose
 * action equals the one passed in.
 */
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;
using System.Linq;
using Button = System.Windows.Input.MouseButton;

namespace Galbetor.Module.MG638.Protocol.Layout.Mutation
{
    public class MG638LayoutKeyboard
    {
        /// <summary>
        /// This is a public, mutable static field, so any edit to the set changes what
        /// GetDefaultPosition returns for every caller.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
        {
            #region build-in mouse
            new KeyPosition(0, 0, new MouseButtonAction(Button.Left)),
            new KeyPosition(1, 1, new MouseButtonAction(Button.Right)),
            new KeyPosition(2, 2, new MouseButtonAction(Button.Middle)),
            new KeyPosition(-1, 3, new MouseButtonAction(MouseButtonAction.ScrollUp)),
            new KeyPosition(-1, 4, new MouseButtonAction(MouseButtonAction.ScrollDown)),
            new KeyPosition(3, 6, new MouseButtonAction(Button.XButton1)),
            new KeyPosition(4, 5, new MouseButtonAction(Button.XButton2)),

            new KeyPosition(5, 7, new MouseButtonAction(MouseButtonAction.LightingNoOff)),
            new KeyPosition(6, 8, new MouseButtonAction(MouseButtonAction.LightingSwitch)),
            new KeyPosition(7, 9, new MouseButtonAction(MouseButtonAction.DPISwitch)),
            new KeyPosition(-1, 10, new MouseButtonAction(MouseButtonAction.Stealth)),
            #endregion
        };

        public static KeyPosition GetDefaultPosition(Galbetor.UI.KeyAction.Interface.IBareButtonAction bare_action)
        {
            if (bare_action is MouseButtonAction action)
            {
                // The match uses MouseButtonAction.Equals, not reference identity, so a freshly
                // built action can find the stored entry.
                var position = KeyMatrix.FirstOrDefault(o => o.KeyAction is MouseButtonAction same && same.Equals(action));
                if (position != null)
                {
                    return position;
                }
            }
            // Null comes back both for actions that are not MouseButtonAction and for mouse
            // actions absent from KeyMatrix, so callers must handle null.
            return null;
        }
    }
}
