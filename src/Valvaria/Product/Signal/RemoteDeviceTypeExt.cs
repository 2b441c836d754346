/*
 * Converts a MaxTransmissionCount enum value to the plain count it names, such as SixtyFour to 64.
 */
namespace Valvaria.Product.Signal
{
    public static class RemoteDeviceTypeExt
    {
        public static int ToInt(this MaxTransmissionCount maxTransmissionCount)
        {
            switch (maxTransmissionCount)
            {
                case MaxTransmissionCount.Sixteen: return 16;
                case MaxTransmissionCount.SixtyFour: return 64;
                case MaxTransmissionCount.OneHundredTwentyEight: return 128;
                case MaxTransmissionCount.TwoHundredFiftyFive: return 255;
                // Any other value, including an undefined cast, maps to 0.
                default:
                    return 0;
            }
        }
    }
}
