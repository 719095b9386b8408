// Stand-in for ReactiveUI's WPF package: maps the XAML namespace the views use to ReactiveUI.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]
