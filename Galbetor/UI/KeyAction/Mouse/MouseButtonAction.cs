using System.Windows.Input;
using Galbetor.UI.KeyAction.Interface;
using Legion.Haller;
using ReactiveUI;

namespace Galbetor.UI.KeyAction.Mouse
{
    /// <summary>
    /// A mouse button action. Beside the five buttons it names the other things a mouse button can
    /// do, as MouseButton values above XButton2, each distinct since the tables key on them. Two
    /// actions are equal when their Scancode is; GetHashCode stays the identity hash, as for the
    /// keyboard actions.
    /// </summary>
    public class MouseButtonAction : ReactiveObject, IBareButtonAction
    {
        public static readonly MouseButton ScrollUp = (MouseButton)5;
        public static readonly MouseButton ScrollDown = (MouseButton)6;
        public static readonly MouseButton LightingNoOff = (MouseButton)7;
        public static readonly MouseButton LightingSwitch = (MouseButton)8;
        public static readonly MouseButton DPISwitch = (MouseButton)9;
        public static readonly MouseButton Disable1 = (MouseButton)10;
        public static readonly MouseButton Disable2 = (MouseButton)11;
        public static readonly MouseButton Stealth = (MouseButton)12;

        public static readonly MouseButtonAction LBUTTON = new MouseButtonAction(MouseButton.Left);

        private string _name;

        public MouseButtonAction(MouseButton scancode)
        {
            Scancode = scancode;
            _name = Internationalization.FindString(NameKey(scancode));
        }

        public MouseButton Scancode { get; }

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public override bool Equals(object obj)
        {
            return obj is MouseButtonAction other && Scancode == other.Scancode;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static string NameKey(MouseButton button)
        {
            switch ((int)button)
            {
                case 0: return "sytemex.Keyboard.MouseLeft";
                case 1: return "sytemex.Keyboard.MouseMiddle";
                case 2: return "sytemex.Keyboard.MouseRight";
                case 3: return "sytemex.Keyboard.Mouse4";
                case 4: return "sytemex.Keyboard.Mouse5";
                case 5: return "sytemex.Keyboard.Mouseup";
                case 6: return "sytemex.Keyboard.Mousedown";
                case 7: return "Legion.Mouse.LightingNoOff";
                case 8: return "Legion.Mouse.LightingSwitch";
                case 9: return "Legion.Mouse.DPISwitch";
                case 12: return "Legion.Mouse.Stealth";
                default: return "Legion.Action.Disable";
            }
        }
    }
}
