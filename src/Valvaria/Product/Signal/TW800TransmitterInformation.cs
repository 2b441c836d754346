using System;
using System.Text;

namespace Valvaria.Product.Signal {
	/// <summary>
	/// TW800 Specific Transmitter Infromations
	/// </summary>
	public class TW800TransmitterInformation {
		/// <summary>
		/// Bit position of low battery
		/// </summary>
		public const int LowBatteryBitPosition = 1;

		/// <summary>
		/// Gets or Sets whether it is low battery，RW对象
		/// </summary>
		public bool IsLowBatteryConstant { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="TW800TransmitterInformation"/> class
		/// </summary>
		public TW800TransmitterInformation() {
			IsLowBatteryConstant = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TW800TransmitterInformation"/> class
		/// </summary>
		/// <param name="transmitterInformationBytes">Transmitter information bytes</param>
		public TW800TransmitterInformation(byte[] transmitterInformationBytes) {
			// Only the second character carries the low battery bit. The first character is a
			// leading zero pad and plays no part in the flag.
			const int transmitterInformationLength = 2;
			const int startPosition = 0;
			const int endPosition = 1;

			//取得した値はASCIIでの2桁の値なので、0パディング部分は除外し、残りの値のみを使用する
			if(transmitterInformationBytes.Length == transmitterInformationLength) {
				var str = Encoding.ASCII.GetString(transmitterInformationBytes);
				// Substring(startPosition, endPosition) is used as start plus length, so each call
				// reads one character.
				var bits0 = Convert.ToInt32(str.Substring(startPosition, endPosition), TW800SignalBase.Base16);
				var bits1 = Convert.ToInt32(str.Substring(endPosition, endPosition), TW800SignalBase.Base16);

				// Any other length leaves the flag false. Non-hex characters throw
				// FormatException.
				IsLowBatteryConstant = (bits1 & LowBatteryBitPosition) == LowBatteryBitPosition;
			} else IsLowBatteryConstant = false;
		}

		/// <summary>
		/// Method for transformation into byte array
		/// </summary>
		/// <returns>Byte array</returns>
		public byte[] ToBytes() {
			// The output is always two ASCII characters. The first stays '0' and the second is '0'
			// or '1'.
			var arr = new[] { (byte)Ascii.Zero, (byte)Ascii.Zero };
			var value = Convert.ToString(0 + (IsLowBatteryConstant ? 1 : 0), TW800SignalBase.Base16);
			var bytes = Encoding.ASCII.GetBytes(value);

			// A value that does not fit in one hex character falls back to "00".
			if(bytes.Length != 1) return arr;
			arr[1] = bytes[0];

			return arr;
		}
	}
}
