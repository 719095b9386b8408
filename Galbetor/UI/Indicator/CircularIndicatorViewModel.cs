using ReactiveUI;

namespace Galbetor.UI.Indicator
{
    /// <summary>
    /// The dot beside a mouse button on the device picture; it lights while its key is hovered.
    /// </summary>
    public class CircularIndicatorViewModel : ReactiveObject
    {
        private bool _isHighlight;

        public bool IsHighlight
        {
            get => _isHighlight;
            set => this.RaiseAndSetIfChanged(ref _isHighlight, value);
        }
    }
}
