namespace Valvaria.Product.Signal
{
    /// <summary>
    /// 
    /// </summary>
    public enum EnGuardError
    {
        /// <summary>
        /// 
        /// </summary>
        None = 0,
        /// <summary>
        /// 
        /// </summary>
        Judge = 1
    }

    /// <summary>
    /// 
    /// </summary>
    public interface IEnGuardSignal : ITW800Signal
    {
        /// <summary>
        /// 
        /// </summary>
        int Sensor1ThresholdValue { get; }
        /// <summary>
        /// 
        /// </summary>
        int Sensor1MesurementValue { get; }
        /// <summary>
        /// 
        /// </summary>
        int Sensor2ThresholdValue { get; }
        /// <summary>
        /// 
        /// </summary>
        int Sensor2MesurementValue { get; }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        bool IsEquipped();
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        bool IsError();
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        EnGuardError GetError();
    }
}
