/*
 * Holds a fixed set of key positions, each pairing two numbers with one mouse button action, and
 * finds the position that belongs to a given action. Three entries use -1 as their first number.
 * Lookups go through GetDefaultPosition, which accepts only MouseButtonAction values and compares
 * them with their Equals.
 */
namespace Galbetor.Module.MG646A.Protocol.Layout.Mutation
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    using Galbetor.UI.KeyAction.Interface;
    using Galbetor.UI.KeyAction.Mouse;
    using Galbetor.UI.KeyLayout;


    using ReactiveUI;

    public class MG646ALayoutKeyboard
    {
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
                                {
                                    new KeyPosition(0, 0, new MouseButtonAction(MouseButton.Left)),
                                    new KeyPosition(1, 1, new MouseButtonAction(MouseButton.Right)),
                                    new KeyPosition(2, 2, new MouseButtonAction(MouseButton.Middle)),
                                    new KeyPosition(-1, 3, new MouseButtonAction(MouseButtonAction.ScrollUp)),
                                    new KeyPosition(-1, 4, new MouseButtonAction(MouseButtonAction.ScrollDown)),
                                    new KeyPosition(3, 6, new MouseButtonAction(MouseButton.XButton1)),
                                    new KeyPosition(4, 5, new MouseButtonAction(MouseButton.XButton2)),
                                    new KeyPosition(5, 7, new MouseButtonAction(MouseButtonAction.LightingNoOff)),
                                    new KeyPosition(6, 8, new MouseButtonAction(MouseButtonAction.LightingSwitch)),
                                    new KeyPosition(7, 9, new MouseButtonAction(MouseButtonAction.DPISwitch)),
                                    new KeyPosition(-1, 10, new MouseButtonAction(MouseButtonAction.Stealth))
                                };

        public static KeyPosition GetDefaultPosition(IBareButtonAction bare_action)
        {
            if (bare_action is MouseButtonAction i)
            {
                // Matches by MouseButtonAction equality, not by position numbers; the entries are
                // built from different actions, so the first match found is the one wanted.
                KeyPosition p = KeyMatrix.FirstOrDefault(o => o.KeyAction is MouseButtonAction m && m.Equals(i));

                if (p != null)
                {
                    return p;
                }
            }

            // Reached for any other action type and for mouse actions not in the set, such as
            // Disable1, so callers must handle null.
            return null;
        }
    }
}
