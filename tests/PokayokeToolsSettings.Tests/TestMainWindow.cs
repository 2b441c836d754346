namespace PokayokeToolsSettings
{
    /// <summary>
    /// Test-only stand-in for the WPF MainWindow, which cannot load here: ProductFactory.cs is
    /// compiled into this project and binds to this class (CS0436), which has just the member the
    /// factory calls.
    /// </summary>
    public class MainWindow
    {
        public void WriteToDebugWindow(string debugMessage)
        {
        }
    }
}
