using System;

namespace Valvaria.Product.Command.TW870R
{
    /// <summary>
    /// 
    /// </summary>
    [Flags]
    public enum OperationMode
    {
        /// <summary>
        /// 
        /// </summary>
        NotDefined = -1,
        /// <summary>
        /// 
        /// </summary>
        SoftwareUpdate,
        /// <summary>
        /// 
        /// </summary>
        NormalCommunication,
        /// <summary>
        /// 
        /// </summary>
        Pairing,
        /// <summary>
        /// 
        /// </summary>
        Monitor,
        /// <summary>
        /// 
        /// </summary>
        TransmitterSetting,
        /// <summary>
        /// 
        /// </summary>
        XPortPasswordReset,
        /// <summary>
        /// 
        /// </summary>
        BoardInspection,
        /// <summary>
        /// 
        /// </summary>
        FinishedProductShippingInspection,
        /// <summary>
        /// 
        /// </summary>
        MemoryError
    }
}
