// Stand-in for ReactiveUI's WPF package: shows the view of its router's current view model.
using System;
using System.Windows;

namespace ReactiveUI
{
    public class RoutedViewHost : ViewModelViewHost
    {
        public static readonly DependencyProperty RouterProperty = DependencyProperty.Register(
            nameof(Router), typeof(RoutingState), typeof(RoutedViewHost),
            new PropertyMetadata(null, (d, e) => ((RoutedViewHost)d).Follow((RoutingState)e.NewValue)));

        private IDisposable _current;

        public RoutingState Router
        {
            get => (RoutingState)GetValue(RouterProperty);
            set => SetValue(RouterProperty, value);
        }

        private void Follow(RoutingState router)
        {
            _current?.Dispose();
            _current = router?.CurrentViewModel.Subscribe(vm => ViewModel = vm);
        }
    }
}
