namespace Valvaria.IO
{
    /// <summary>
    /// 
    /// </summary>
    public enum InitialCrcValue
    {
        /// <summary>
        /// 
        /// </summary>
        Zeros = 0x0000,
        /// <summary>
        /// 
        /// </summary>
        NonZero1 = 0xffff,
        /// <summary>
        /// 
        /// </summary>
        NonZero2 = 0x1D0F
    }
}
