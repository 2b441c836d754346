using System;
using System.Linq;

namespace Valvaria.Product.Signal {
	/// <summary>
	/// TW800 Specific Short Signal Format
	/// </summary>
	public class TW800SignalShort : TW800SignalBase {
		/// <summary>
		/// Start bytes
		/// </summary>
		private static readonly byte[] FormatStartBytes = { 0xFF, 0xFF, 0xFF, 0x02 };

		/// <summary>
		/// End bytes
		/// </summary>
		private static readonly byte[] FormatEndBytes = { 0x03 };

		/// <summary>
		/// Payload length
		/// </summary>
		private static readonly int FormatPayloadLength = 12;

		/// <summary>
		/// Length to save after payload
		/// </summary>
		private static readonly int FormatAfterPayloadLength = 2;

		/// <summary>
		/// Gets transmission count
		/// </summary>
		public override int TransmissionCount {
			get {
				// The short format carries no transmission count, so this is always 0.
				return 0;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TW800SignalShort"/> class
		/// </summary>
		public TW800SignalShort() : base(FormatStartBytes, FormatEndBytes, FormatPayloadLength, FormatAfterPayloadLength) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TW800SignalShort"/> class
		/// </summary>
		/// <param name="signalBytes">Signal bytes</param>
		public TW800SignalShort(byte[] signalBytes) : base(signalBytes, FormatStartBytes, FormatEndBytes, FormatPayloadLength, FormatAfterPayloadLength) {
		}

		/// <summary>
		/// Long Data format
		/// </summary>
		/// <returns>False</returns>
		public override bool IsLongDataFormat() {
			// The short frame is never the long data format.
			return false;
		}

		/// <summary>
		/// Whether it is in EnGuard or ST800THA01 format
		/// </summary>
		/// <returns>False</returns>
		public override bool IsEnGuardFormat() {
			// A short frame can never be EnGuard or ST800THA01, because those checks need the long
			// layout.
			return false;
		}

		/// <summary>
		/// Whether it is low battery
		/// </summary>
		/// <returns>False</returns>
		public override bool IsLowSignal() {
			// The short format carries no low battery flag, so this always reports false.
			return false;
		}

		/// <summary>
		/// Method to generate the necessary commands
		/// </summary>
		/// <param name="serialNo">Serial number</param>
		/// <param name="isFiredFromLimitSwitch">Whether it is triggering from the limit switch</param>
		/// <param name="batteryIsLow">Whether the battery is dead</param>
		/// <returns>Generate command</returns>
		public override byte[] GenerateCommand(string serialNo, bool isFiredFromLimitSwitch, bool batteryIsLow) {
			// The short payload holds only the base fields plus the end byte, with no dummy bytes,
			// count or transmitter information.
			var payload = CreatePayloadBytes(serialNo, isFiredFromLimitSwitch, batteryIsLow, MaxTransmissionCount.Sixteen).Concat(FormatEndBytes).ToArray();
			// The checksum is computed over the payload including the end byte, and the start
			// bytes are excluded.
			var generatedData = FormatStartBytes.Concat(payload).Concat(CalculateCheckSum(payload)).ToArray();

			// A length mismatch returns an empty array instead of throwing, so callers must check
			// for zero length.
			return (generatedData.Length != Length) ? new byte[] { } : generatedData;
		}

		/// <summary>
		/// Method to generate the necessary commands
		/// </summary>
		/// <param name="serialNo">Serial number</param>
		/// <param name="isFiredFromLimitSwitch">Whether it is triggering from the limit switch</param>
		/// <param name="batteryIsLow">Whether the battery is dead</param>
		/// <param name="transmissionCount">Transmission count</param>
		/// <param name="information">Transmitter information</param>
		/// <returns>Command Bytes</returns>
		/// <exception cref="NotSupportedException">Always thrown when called</exception>
		public override byte[] GenerateCommand(string serialNo, bool isFiredFromLimitSwitch, bool batteryIsLow, int transmissionCount, TW800TransmitterInformation information) {
			// The short format has no count or transmitter fields, so this overload is unsupported
			// here.
			throw new NotSupportedException();
		}
	}
}
