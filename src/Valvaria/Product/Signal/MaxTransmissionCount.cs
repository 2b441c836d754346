namespace Valvaria.Product.Signal
{
    /// <summary>
    /// 
    /// </summary>
    public enum MaxTransmissionCount
    {
        /// <summary>
        /// 
        /// </summary>
        NotDefined = -1,
        /// <summary>
        /// 
        /// </summary>
        Sixteen,
        /// <summary>
        /// 
        /// </summary>
        SixtyFour,
        /// <summary>
        /// 
        /// </summary>
        OneHundredTwentyEight,
        /// <summary>
        /// 
        /// </summary>
        TwoHundredFiftyFive
    }
}
