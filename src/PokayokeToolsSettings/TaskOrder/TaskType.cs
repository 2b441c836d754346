namespace PokayokeToolsSettings.TaskOrder
{
    /// <summary>
    /// 
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// 
        /// </summary>
        NotDefined = 0,
        /// <summary>
        /// 
        /// </summary>
        CheckConnectedProduct,
        /// <summary>
        /// 
        /// </summary>
        ExecuteCommand,
        /// <summary>
        /// 
        /// </summary>
        NotifyToUserWhenEnded
    }
}
