namespace ScumLauncher
{
    /// <summary>
    /// The launcher's main window. Its content and logic are not part of this repository yet; this
    /// empty window only lets App.OnStartup build and show it.
    /// </summary>
    public class MainWindow : System.Windows.Window
    {
    }
}
