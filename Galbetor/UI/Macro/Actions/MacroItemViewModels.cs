/*
 * The kinds of row a macro's step list holds: a key or mouse button pressed or released, a pause
 * and a wheel step. Each derives from MacroItemBaseViewModel, so every row carries the list's
 * delete, insert and move commands, which act on the row passed to them; the rows themselves only
 * hold their values.
 */
using System.Windows.Input;

namespace Galbetor.UI.Macro.Actions
{
    /// <summary>A key pressed or released; Scancode is its PS/2 set-1 code.</summary>
    public class MacroKeyItemViewModel : MacroItemBaseViewModel
    {
        public enum KeyStatusEnum
        {
            Status_Press,
            Status_Release,
        }

        public MacroKeyItemViewModel(KeyStatusEnum status, byte[] scancode, bool isNew)
        {
            KeyStatus = status;
            Scancode = scancode;
        }

        public KeyStatusEnum KeyStatus { get; set; }

        public byte[] Scancode { get; set; }
    }

    /// <summary>
    /// A mouse button pressed or released, given as a WPF MouseButton rather than as code bytes.
    /// </summary>
    public class MacroMouseItemViewModel : MacroItemBaseViewModel
    {
        public enum MouseStatusEnum
        {
            Status_Press,
            Status_Release,
        }

        public MacroMouseItemViewModel(MouseStatusEnum status, MouseButton scancode, bool isNew)
        {
            KeyStatus = status;
            Scancode = scancode;
        }

        /// <summary>
        /// Named KeyStatus like the key row's property, though it holds a MouseStatusEnum.
        /// </summary>
        public MouseStatusEnum KeyStatus { get; set; }

        public MouseButton Scancode { get; set; }
    }

    /// <summary>A pause, in milliseconds.</summary>
    public class MacroIntervalItemViewModel : MacroItemBaseViewModel
    {
        public MacroIntervalItemViewModel(uint interval)
        {
            Interval = interval;
        }

        /// <summary>
        /// Unsigned, so a pause can never be negative; a row of 500 is a half-second pause.
        /// </summary>
        public uint Interval { get; set; }
    }

    /// <summary>A wheel step, up or down.</summary>
    public class MacroMouseRollerItemViewModel : MacroItemBaseViewModel
    {
        public MacroMouseRollerItemViewModel(bool isUp, bool isNew)
        {
            IsUp = isUp;
        }

        public bool IsUp { get; set; }
    }
}
