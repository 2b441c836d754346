using System;

namespace Valvaria.Product.Command.TW870R
{
    /// <summary>
    /// 
    /// </summary>
    [Flags]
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
        OnehundredTwentyEight,
        /// <summary>
        /// 
        /// </summary>
        TwohundredFiftyfive
    }
}
