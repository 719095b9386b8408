/*
 * Defines the step kinds of a macro, each with value equality. Key steps compare their scancode
 * bytes in order, mouse button steps compare their MouseButton, interval steps compare their
 * milliseconds, and wheel steps match any object of their class. A press never equals a release of
 * the same key or button, because each Equals first checks that the other object is of its own
 * class.
 */
using System.Linq;
using System.Windows.Input;
using Galbetor.Database.Macro.Interface;

namespace Galbetor.Database.Macro
{
    /// <summary>A key pressed; Scancode is its PS/2 set-1 code.</summary>
    public class MacroPressKeyboardAction : IMacroAction
    {
        public byte[] Scancode { get; set; }

        /// <summary>
        /// Both Scancode arrays must be non-null, since SequenceEqual throws on null; two distinct
        /// arrays {0x01, 0x02} are equal here.
        /// </summary>
        public override bool Equals(object obj) => obj is MacroPressKeyboardAction other && Scancode.SequenceEqual(other.Scancode);
    }

    /// <summary>A key released; Scancode is its PS/2 set-1 code.</summary>
    public class MacroReleaseKeyboardAction : IMacroAction
    {
        public byte[] Scancode { get; set; }

        public override bool Equals(object obj) => obj is MacroReleaseKeyboardAction other && Scancode.SequenceEqual(other.Scancode);
    }

    public class MacroPressMouseButtonAction : IMacroAction
    {
        /// <summary>
        /// Holds the WPF MouseButton enum value, compared with == in Equals.
        /// </summary>
        public MouseButton Scancode { get; set; }

        public override bool Equals(object obj) => obj is MacroPressMouseButtonAction other && Scancode == other.Scancode;
    }

    public class MacroReleaseMouseButtonAction : IMacroAction
    {
        public MouseButton Scancode { get; set; }

        public override bool Equals(object obj) => obj is MacroReleaseMouseButtonAction other && Scancode == other.Scancode;
    }

    public class MacroMouseWheelUpAction : IMacroAction
    {
        /// <summary>
        /// Carries no data, so every wheel-up step equals every other.
        /// </summary>
        public override bool Equals(object obj) => obj is MacroMouseWheelUpAction;
    }

    public class MacroMouseWheelDownAction : IMacroAction
    {
        public override bool Equals(object obj) => obj is MacroMouseWheelDownAction;
    }

    /// <summary>A pause between two steps, in milliseconds.</summary>
    public class MacroIntervalAction : IMacroAction
    {
        /// <summary>
        /// A uint, so a pause cannot be negative; two pauses are equal only at the same count of
        /// milliseconds.
        /// </summary>
        public uint Interval { get; set; }

        public override bool Equals(object obj) => obj is MacroIntervalAction other && Interval == other.Interval;
    }
}
