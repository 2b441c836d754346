namespace Valvaria.IO.File
{
    /// <summary>
    /// 
    /// </summary>
    public enum LineBreakCode
    {
        /// <summary>
        /// 
        /// </summary>
        CR,
        /// <summary>
        /// 
        /// </summary>
        LF,
        /// <summary>
        /// 
        /// </summary>
        CRLF
    }
}
