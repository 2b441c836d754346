namespace Valvaria.IO
{
    /// <summary>
    /// 
    /// </summary>
    internal interface IStreamFormat
    {
        /// <summary>
        /// 
        /// </summary>
        byte[] StartBytes { get; }
        /// <summary>
        /// 
        /// </summary>
        byte[] EndBytes { get; }
        /// <summary>
        /// 
        /// </summary>
        int PayloadLength { get; }
        /// <summary>
        /// 
        /// </summary>
        int AfterEndBytesLength { get; }
        /// <summary>
        /// 
        /// </summary>
        int Length { get; }
        /// <summary>
        /// 
        /// </summary>
        bool IsFixed { get; }
        /// <summary>
        /// 
        /// </summary>
        bool UseSeparatorBetweenStartBytesAndPayload { get; }
        /// <summary>
        /// 
        /// </summary>
        byte[] SeparatorBetweenStartBytesAndPayload { get; }
    }
}
