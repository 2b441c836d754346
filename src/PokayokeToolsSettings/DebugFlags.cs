using System;

namespace PokayokeToolsSettings
{
    /// <summary>
    /// 
    /// </summary>
    [Flags]
    public enum DebugFlags
    {
        /// <summary>
        /// 
        /// </summary>
        None = 0,
        /// <summary>
        /// 
        /// </summary>
        DebugWindow = 1 << 0,
        /// <summary>
        /// 
        /// </summary>
        DebugMenu = 1 << 1,
        /// <summary>
        /// 
        /// </summary>
        DebugPort = 1 << 2,
        /// <summary>
        /// 
        /// </summary>
        DebugProduct = 1 << 3,
        /// <summary>
        /// 
        /// </summary>
        DebugProductType = 1 << 4,
        /// <summary>
        /// 
        /// </summary>
        DebugProductSerialNo = 1 << 5,
        /// <summary>
        /// 
        /// </summary>
        DebugProductVersion = 1 << 6,
        /// <summary>
        /// 
        /// </summary>
        DebugProductOperationMode = 1 << 7,
        /// <summary>
        /// 
        /// </summary>
        DebugIgnoreVersionCompatible = 1 << 8,
        /// <summary>
        /// 
        /// </summary>
        DebugAllCommandSucessful = 1 << 9,
        /// <summary>
        /// 
        /// </summary>
        DebugAllCommandFailed = 1 << 10,
    }
}
