using System.Windows;

namespace Galbetor.UI.KeyLayout
{
    /// <summary>
    /// Where a key sits on a layout picture: its layout id and how its label is aligned.
    /// </summary>
    public interface IKeyLayoutLocation
    {
        int Offset { get; }

        VerticalAlignment Vertical { get; }

        HorizontalAlignment Horizontal { get; }
    }
}
