using System;
using System.Linq;
using System.Text;

namespace Valvaria.Product.Signal {
	/// <summary>
	/// TW800Specific Monitor Signal Format
	/// </summary>
	public class TW800SignalMonitor : TW800SignalLong {
		/// <summary>
		/// Start position of the transmission channel
		/// </summary>
		private const int c_TransmissionChannelStartPosition = 40;

		/// <summary>
		/// Length of the transmission channel
		/// </summary>
		private const int c_TransmissionChannelLength = 2;

		/// <summary>
		/// Length of the dummy bytes
		/// </summary>
		private const int c_MonitorDummyBytesLength = 20;

		/// <summary>
		/// Payload length
		/// </summary>
		protected static new readonly int FormatPayloadLength = 38;

		/// <summary>
		/// Gets the transmission channel
		/// </summary>
		public int TransmissionChannel {
			// Reads two ASCII hex characters at offset 40, so "1A" gives 26. A frame too short to
			// hold both characters yields 0.
			get {
				var bytes = Bytes.Skip(c_TransmissionChannelStartPosition).Take(c_TransmissionChannelLength).ToArray();

				// "00" is treated as no channel and returns 0 without parsing. Any other pair goes
				// to Convert.ToInt32, which throws FormatException on non-hex characters.
				if(bytes.Length != c_TransmissionChannelLength || (bytes[0] == (byte)Ascii.Zero && bytes[1] == (byte)Ascii.Zero)) return 0;
				return Convert.ToInt32(Encoding.ASCII.GetString(bytes), Base16);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TW800SignalMonitor"/> class
		/// </summary>
		public TW800SignalMonitor() : base(FormatPayloadLength) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TW800SignalMonitor"/> class
		/// </summary>
		/// <param name="signalBytes">Signal bytes</param>
		public TW800SignalMonitor(byte[] signalBytes) : base(FormatPayloadLength, signalBytes) {
		}

		/// <summary>
		/// Checks whether the data is in EnGuard or ST800THA01 format
		/// </summary>
		public override bool IsEnGuardFormat() {
			// The monitor frame carries extra fields after the long payload, so they are cut out
			// first and the EnGuard checks see a long-format frame.
			var longDataBytes = GetLongDataBytes();

			return EnGuardSignalBase.IsEnGuard(longDataBytes) || ST800THA01Signal.Is(longDataBytes);
		}

		/// <summary>
		/// Method to generate the necessary commands
		/// </summary>
		/// <param name="serialNo">Serial number</param>
		/// <param name="isFiredFromLimitSwitch">Whether it is triggering from the limit switch</param>
		/// <param name="batteryIsLow">Whether the battery is dead</param>
		/// <returns>Command Bytes</returns>
		public override byte[] GenerateCommand(string serialNo, bool isFiredFromLimitSwitch, bool batteryIsLow) {
			// Defaults are a transmission count of 0, a fresh transmitter information with low
			// battery off, and channel 0.
			return GenerateCommand(serialNo, isFiredFromLimitSwitch, batteryIsLow, 0, new TW800TransmitterInformation(), 0);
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
		public override byte[] GenerateCommand(string serialNo, bool isFiredFromLimitSwitch, bool batteryIsLow, int transmissionCount, TW800TransmitterInformation information) {
			return GenerateCommand(serialNo, isFiredFromLimitSwitch, batteryIsLow, transmissionCount, information, 0);
		}

		/// <summary>
		/// Method to generate the necessary commands
		/// </summary>
		/// <param name="serialNo">Serial number</param>
		/// <param name="isFiredFromLimitSwitch">Whether it is triggering from the limit switch</param>
		/// <param name="batteryIsLow">Whether the battery is dead</param>
		/// <param name="transmissionCount">Transmission count</param>
		/// <param name="information">Transmitter information</param>
		/// <param name="channel">Transmission channel</param>
		/// <returns>Command Bytes</returns>
		public byte[] GenerateCommand(string serialNo, bool isFiredFromLimitSwitch, bool batteryIsLow, int transmissionCount, TW800TransmitterInformation information, int channel) {
			// Field order is fixed: the base payload, 20 dummy bytes, the count as two hex
			// characters, two transmitter information bytes, the channel as two hex characters,
			// then the end bytes. A count or channel above 255 formats as three or more
			// characters, so the total length check below fails.
			var payload = CreatePayloadBytes(serialNo, isFiredFromLimitSwitch, batteryIsLow, Valvaria.Product.Signal.MaxTransmissionCount.Sixteen).Concat(CreateDummyBytes(c_MonitorDummyBytesLength)).Concat(Encoding.ASCII.GetBytes(transmissionCount.ToString("X2"))).Concat(information.ToBytes()).Concat(Encoding.ASCII.GetBytes(channel.ToString("X2"))).Concat(FormatEndBytes).ToArray();
			// The checksum covers the payload and the end bytes, but not the start bytes.
			var generatedData = FormatStartBytes.Concat(payload).Concat(CalculateCheckSum(payload)).ToArray();

			// An empty array rather than an exception signals that the frame did not reach the
			// expected length. Callers must check for zero length.
			return (generatedData.Length != Length) ? new byte[] { } : generatedData;
		}

		/// <summary>
		/// Method to get as a Long Data byte array
		/// </summary>
		/// <returns>Byte array</returns>
		private byte[] GetLongDataBytes() {
			// An empty frame gives an empty result instead of partial slices.
			if(Bytes.Length < 1) return new byte[] { };

			// Keeps the start bytes plus the long-format payload (the base class's 36), drops the
			// monitor-only channel, and then appends the end bytes and the trailing checksum area,
			// which follow this class's 38-byte payload.
			var startBytes = Bytes.Take(FormatStartBytes.Length + TW800SignalLong.FormatPayloadLength);
			var endBytes = Bytes.Skip(FormatStartBytes.Length + FormatPayloadLength).Take(FormatEndBytes.Length + FormatAfterPayloadLength);

			return startBytes.Concat(endBytes).ToArray();
		}
	}
}
