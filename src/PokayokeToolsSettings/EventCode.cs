namespace PokayokeToolsSettings
{
    /// <summary>
    /// 
    /// </summary>
    public enum EventCode
    {
        /// <summary>
        /// 
        /// </summary>
        LanguageChanged = 0,

        /// <summary>
        /// 
        /// </summary>
        ProductConnected = 1,
        /// <summary>
        /// 
        /// </summary>
        ProductTemporaryDisconnected = 2,
        /// <summary>
        /// 
        /// </summary>
        ProductReconnected = 3,
        /// <summary>
        /// 
        /// </summary>
        ProductDisconnected = 4,
        /// <summary>
        /// 
        /// </summary>
        MonitorSignalReceived = 5,
        /// <summary>
        /// 
        /// </summary>
        UnknownError = 9999
    }
}
