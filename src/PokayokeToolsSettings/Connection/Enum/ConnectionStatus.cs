namespace PokayokeToolsSettings.Connection.Enum
{
    /// <summary>
    /// 
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// 
        /// </summary>
        Disconnected,
        /// <summary>
        /// 
        /// </summary>
        Connecting,
        /// <summary>
        /// 
        /// </summary>
        Connected,
        /// <summary>
        /// 
        /// </summary>
        Initialized
    }
}
