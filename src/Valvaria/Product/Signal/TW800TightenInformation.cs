using System;
using System.Text;

namespace Valvaria.Product.Signal {
	/// <summary>
	/// TW800 Specific Tighten Informations
	/// </summary>
	public class TW800TightenInformation {
		/// <summary>
		/// Payload length
		/// </summary>
		public const int PayloadLength = 2;

		/// <summary>
		/// Bit position of low battery
		/// </summary>
		public const int LowBatteryBitPosition = 1;

		/// <summary>
		/// Start bit position of MAX transmission count
		/// </summary>
		public const int MaxTransmissionStartBitPosition = 4;

		/// <summary>
		/// End bit position of MAX transmission count
		/// </summary>
		public const int MaxTransmissionEndBitPosition = 8;

		/// <summary>
		/// Bit position of limit switch
		/// </summary>
		public const int LimitSwitchBitPosition = 1;

		/// <summary>
		/// Bit position of test switch
		/// </summary>
		public const int TestSwitchBitPosition = 2;

		/// <summary>
		/// Gets whether the limit switch is triggered
		/// </summary>
		public bool IsLimitSwitchTrigger { get; }

		/// <summary>
		/// Gets whether the test switch is triggered
		/// </summary>
		public bool IsTestSwitchTrigger { get; }

		/// <summary>
		/// Gets whether it is a low battery
		/// </summary>
		public bool IsLowBattery { get; }

		/// <summary>
		/// Gets MAX transmission Count
		/// </summary>
		public MaxTransmissionCount MaxTransmissionCount { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="TW800TightenInformation"/> class
		/// </summary>
		public TW800TightenInformation() {
			IsLimitSwitchTrigger = false;
			IsTestSwitchTrigger = false;
			IsLowBattery = false;
			MaxTransmissionCount = MaxTransmissionCount.NotDefined;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TW800TightenInformation"/> class
		/// </summary>
		/// <param name="tightenInformationData">Tighten information data</param>
		public TW800TightenInformation(byte[] tightenInformationData) : this() {
			// Input of any other length leaves every flag false and MaxTransmissionCount
			// NotDefined, the values set by this().
			if(tightenInformationData.Length != PayloadLength) return;

			// The data is two ASCII hex digits, the first holding battery and count bits and the
			// second holding the switch bits. For example "D1" gives first=13 and second=1, which
			// means limit switch on, low battery on, and count code 3.
			var bytes = Encoding.ASCII.GetString(tightenInformationData);
			// A non-hex character throws FormatException. Nothing catches it here.
			var firstData = Convert.ToInt32(bytes.Substring(0, 1), TW800SignalBase.Base16);
			var secondData = Convert.ToInt32(bytes.Substring(1, 1), TW800SignalBase.Base16);
			IsLimitSwitchTrigger = (secondData & LimitSwitchBitPosition) == LimitSwitchBitPosition;
			IsTestSwitchTrigger = (secondData & TestSwitchBitPosition) == TestSwitchBitPosition;
			IsLowBattery = (firstData & LowBatteryBitPosition) == LowBatteryBitPosition;

			// Bit 2 (value 4) of the first digit becomes the low bit of the count code, and bit 3
			// (value 8) becomes the high bit. The code therefore ranges from 0 to 3.
			int b0 = (firstData & MaxTransmissionStartBitPosition) == MaxTransmissionStartBitPosition ? 1 : 0;
			int b1 = (firstData & MaxTransmissionEndBitPosition) == MaxTransmissionEndBitPosition ? 1 : 0;
			byte transmissionCode = (byte)(b0 + (b1 << 1));//b0 is the lower bit, b1 is the upper bit of transmissionCode

			// The code is cast without checking whether it is a defined member of the enum.
			MaxTransmissionCount = (MaxTransmissionCount)Enum.ToObject(typeof(MaxTransmissionCount), transmissionCode);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TW800TightenInformation"/> class
		/// </summary>
		/// <param name="limitSwitchTrigger">Whether the limit switch is triggered</param>
		/// <param name="testSwitchTrigger">Whether the test switch is triggered</param>
		/// <param name="isLowBattery">Whether it is a low battery</param>
		/// <param name="maxTransmissionCount">Maximum number of communication</param>
		public TW800TightenInformation(bool limitSwitchTrigger, bool testSwitchTrigger, bool isLowBattery, MaxTransmissionCount maxTransmissionCount) {
			IsLimitSwitchTrigger = limitSwitchTrigger;
			IsTestSwitchTrigger = testSwitchTrigger;
			IsLowBattery = isLowBattery;
			MaxTransmissionCount = maxTransmissionCount;
		}

		/// <summary>
		/// Checks whether it is valid
		/// </summary>
		public bool IsValid() {
			// Limit switch alone is valid only while the battery is not low. A count must be
			// defined in either case.
			if(IsLimitSwitchTrigger && IsTestSwitchTrigger == false && IsLowBattery == false && MaxTransmissionCount != MaxTransmissionCount.NotDefined) return true;
			// Test switch alone is valid regardless of battery, but a count must still be defined.
			if(IsLimitSwitchTrigger == false && IsTestSwitchTrigger && MaxTransmissionCount != MaxTransmissionCount.NotDefined) return true;

			return false;
		}

		/// <summary>
		/// Method for transformation into byte array
		/// </summary>
		/// <returns>Byte array</returns>
		public byte[] ToBytes() {
			// The layout differs from the parser. Switches sit in bits 0 to 1 and low battery in
			// bit 4, so it lands in the first hex digit at value 1. The count is shifted by 6, so
			// code 3 gives 0xC0. For example, limit switch plus low battery plus code 1 gives
			// 0x51, which is "51".
			var data = 0;
			data += IsLimitSwitchTrigger ? LimitSwitchBitPosition : 0;
			data += IsTestSwitchTrigger ? TestSwitchBitPosition : 0;
			data += IsLowBattery ? (LowBatteryBitPosition << 4) : 0;
			// A count value of 4 or more shifted by 6 exceeds 0xFF, making "X2" emit three
			// characters.
			data += (MaxTransmissionCount != MaxTransmissionCount.NotDefined) ? ((int)MaxTransmissionCount << 6) : 0;

			// X2 pads to at least two uppercase hex characters.
			var str = data.ToString("X2");
			return Encoding.ASCII.GetBytes(str);
		}

		/// <summary>
		/// Convert the string
		/// </summary>
		/// <returns>Value</returns>
		public override string ToString() {
			return Encoding.ASCII.GetString(ToBytes());
		}
	}
}
