namespace PokayokeToolsSettings.Connection.Enum
{
    /// <summary>
    /// 
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// 
        /// </summary>
        Dummy,
        /// <summary>
        /// 
        /// </summary>
        Serial,
        /// <summary>
        /// 
        /// </summary>
        Ethernet
    }
}
