using System;

namespace Valvaria.Product.Signal
{
    /// <summary>
    /// 
    /// </summary>
    public interface ITW800Signal
    {
        /// <summary>
        /// 
        /// </summary>
        byte[] Bytes { get; }
        /// <summary>
        /// 
        /// </summary>
        string SerialNo { get; }
        /// <summary>
        /// 
        /// </summary>
        [Obsolete("互換性維持の為に残されているプロパティです。TightenInformationを使用することをお勧めします")]
        string TightenData { get; }
        /// <summary>
        /// 
        /// </summary>
        TW800TightenInformation TightenInformation { get; }
        /// <summary>
        /// 
        /// </summary>
        int TransmissionCount { get; }
        /// <summary>
        /// 
        /// </summary>
        string Payload { get; }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        bool IsFiredFromLimitSwitch();
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        bool IsFiredFromTestSwitch();
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        bool IsLowBattery();
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        bool IsLowSignal();
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        bool IsLongDataFormat();
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        bool IsEnGuardFormat();
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        byte[] GenerateCommand(string serialNo, bool isFiredFromLimitSwitch, bool batteryIsLow);
        /// <summary>
        /// 
        /// </summary>
        /// <param name="serialNo"></param>
        /// <param name="isFiredFromLimitSwitch"></param>
        /// <param name="batteryIsLow"></param>
        /// <param name="transmissionCount"></param>
        /// <param name="information"></param>
        /// <returns></returns>
        byte[] GenerateCommand(string serialNo, bool isFiredFromLimitSwitch, bool batteryIsLow, int transmissionCount, TW800TransmitterInformation information);
    }
}
