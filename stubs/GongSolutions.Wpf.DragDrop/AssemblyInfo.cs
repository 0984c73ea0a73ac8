// Stand-in for the gong-wpf-dragdrop package (not served here): only the members PrivoDor calls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]
