// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served here): only the members PrivoDor calls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
