namespace PrivoDor.Core.Constants
{
    /// <summary>
    /// Names the main window for views that live in the UI project's other namespaces:
    /// nameof(Core.Constants.MainNavigationView) is the window identifier of their content
    /// presentation.
    /// </summary>
    public static class MainNavigationView
    {
    }
}
