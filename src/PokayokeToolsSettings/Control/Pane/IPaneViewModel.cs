namespace PokayokeToolsSettings.Control.Pane
{
    /// <summary>
    /// 
    /// </summary>
    public interface IPaneViewModel
    {
        /// <summary>
        /// 
        /// </summary>
        string Language { get; set; }
    }
}
