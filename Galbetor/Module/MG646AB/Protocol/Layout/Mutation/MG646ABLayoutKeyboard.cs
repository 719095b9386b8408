namespace Galbetor.Module.MG646AB.Protocol.Layout.Mutation
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    using Galbetor.UI.KeyAction.Interface;
    using Galbetor.UI.KeyAction.Mouse;
    using Galbetor.UI.KeyLayout;

    /// <summary>
    /// The six buttons of the mice that speak the receiver's protocol, one per Mouse6 location.
    /// The layout id is the device offset, the key_index the device takes; the default action is
    /// the button's own (MouseActionTable gives its code).
    /// </summary>
    public class MG646ABLayoutKeyboard
    {
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
                                {
                                    new KeyPosition(0, 0, new MouseButtonAction(MouseButton.Left)),
                                    new KeyPosition(1, 1, new MouseButtonAction(MouseButton.Right)),
                                    new KeyPosition(2, 2, new MouseButtonAction(MouseButton.Middle)),
                                    new KeyPosition(3, 3, new MouseButtonAction(MouseButton.XButton1)),
                                    new KeyPosition(4, 4, new MouseButtonAction(MouseButton.XButton2)),
                                    new KeyPosition(5, 5, new MouseButtonAction(MouseButtonAction.DPISwitch))
                                };

        /// <summary>
        /// Returns null for anything that is not one of the six default buttons.
        /// </summary>
        public static KeyPosition GetDefaultPosition(IBareButtonAction bare_action)
        {
            return bare_action is MouseButtonAction i ? KeyMatrix.FirstOrDefault(o => o.KeyAction is MouseButtonAction m && m.Equals(i)) : null;
        }
    }
}
