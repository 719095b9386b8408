using System.Linq;
using Galbetor.UI.KeyAction.Interface;
using ReactiveUI;

namespace Galbetor.UI.KeyAction.Keyboard
{
    /// <summary>
    /// A keyboard action given by its code bytes and a label. Two actions are equal when their code
    /// bytes are, whatever their names or classes: the tables are scanned with fresh instances.
    /// GetHashCode stays the identity hash, because several action tables hold equal codes twice as
    /// dictionary keys and would throw at load with a hash of the bytes.
    /// </summary>
    public class KBBaseAction : ReactiveObject, IBareButtonAction
    {
        private string _name;

        public KBBaseAction(byte[] code, string name)
        {
            Scancode = code;
            _name = name;
        }

        /// <summary>
        /// A two-byte device code: a key or modifier usage followed by 0x00 or 0x08, a media code
        /// followed by 0x06, or Fn; the label comes from the code.
        /// </summary>
        public KBBaseAction(byte[] code) : this(code, KBAction.NameOfDeviceCode(code))
        {
        }

        public byte[] Scancode { get; }

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public override bool Equals(object obj)
        {
            return obj is KBBaseAction other && Scancode.SequenceEqual(other.Scancode);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
