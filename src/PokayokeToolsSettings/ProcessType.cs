namespace PokayokeToolsSettings
{
    /// <summary>
    /// 
    /// </summary>
    public enum ProcessType
    {
        /// <summary>
        /// 
        /// </summary>
        NotDefined = -1,

        /// <summary>
        /// 
        /// </summary>
        Waiting,
        /// <summary>
        /// 
        /// </summary>
        ErrorStopped,
        /// <summary>
        /// 
        /// </summary>
        WaitingReconnect,
        /// <summary>
        /// 
        /// </summary>
        WaitingReconnectCheckingNewOne,
        /// <summary>
        /// 
        /// </summary>
        WaitingResponseWhileSetting,
        /// <summary>
        /// 
        /// </summary>
        DoingBackgroundJob
    }
}
