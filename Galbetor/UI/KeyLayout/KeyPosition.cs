/*
 * Immutable link from a layout button id, stored as Offset, to a device offset and the action
 * bound to that key.
 */
using Galbetor.UI.KeyAction.Interface;

namespace Galbetor.UI.KeyLayout
{
    public class KeyPosition
    {
        public int Offset { get; }
        public int DeviceOffset { get; }
        public IBareButtonAction KeyAction { get; }

        public KeyPosition(int layout_button_id, int device_offset, IBareButtonAction action)
        {
            this.Offset = layout_button_id;
            this.DeviceOffset = device_offset;
            this.KeyAction = action;
        }
    }
}
