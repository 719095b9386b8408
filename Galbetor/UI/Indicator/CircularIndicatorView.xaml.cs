using System;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Galbetor.UI.Indicator
{
    /// <summary>
    /// Draws an indicator dot, lit while IsHighlight is true. With a view model the dot follows the
    /// view model's IsHighlight; without one the owner sets IsHighlight itself.
    /// </summary>
    public partial class CircularIndicatorView : UserControl
    {
        public static readonly DependencyProperty IsHighlightProperty =
            DependencyProperty.Register(nameof(IsHighlight), typeof(bool), typeof(CircularIndicatorView), new PropertyMetadata(false));

        private CircularIndicatorViewModel _viewModel;

        private IDisposable _highlight;

        public CircularIndicatorView()
        {
            InitializeComponent();
        }

        public bool IsHighlight
        {
            get => (bool)GetValue(IsHighlightProperty);
            set => SetValue(IsHighlightProperty, value);
        }

        public CircularIndicatorViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _highlight?.Dispose();
                _viewModel = value;
                _highlight = value?.WhenAnyValue(x => x.IsHighlight).Subscribe(x => IsHighlight = x);
            }
        }
    }
}
