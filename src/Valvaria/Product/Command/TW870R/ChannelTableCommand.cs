using System;
using System.Text;

namespace Valvaria.Product.Command.TW870R {
	/// <summary>
	/// Channel Table command
	/// </summary>
	public class ChannelTableCommand : AtCommandBase {
		/// <summary>
		/// Command name
		/// </summary>
		public const string BaseCommandName = "ChannelTable";

		/// <summary>
		/// Undefined channel value
		/// </summary>
		public const int UndefinedChannelValue = 0;

		/// <summary>
		/// Channel table value counts
		/// </summary>
		public const int ValidChannelTableValueCount = 4;

		/// <summary>
		/// Value separator
		/// </summary>
		public const char ValueSeparator = ',';

		/// <summary>
		/// Gets channel1，R_O对象
		/// </summary>
		public int Channel1 {
			get {
				return GetChannelValue(0);
			}
		}

		/// <summary>
		/// Gets channel2，R_O对象
		/// </summary>
		public int Channel2 {
			get {
				return GetChannelValue(1);
			}
		}

		/// <summary>
		/// Gets channel3，R_O对象
		/// </summary>
		public int Channel3 {
			get {
				return GetChannelValue(2);
			}
		}

		/// <summary>
		/// Gets channel4，R_O对象
		/// </summary>
		public int Channel4 {
			get {
				return GetChannelValue(3);
			}
		}

		/// <summary>
		/// Gets channel table，R_O对象
		/// </summary>
		public string ChannelTable {
			get {
				// A reply with other than four comma-separated values is rejected as a whole, so
				// every channel then reads as 0.
				var str = GetReplyValue();
				if(str.Length == 0) return string.Empty;

				var splitArray = str.Split(ValueSeparator);
				if(splitArray.Length != ValidChannelTableValueCount) return string.Empty;

				return str;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ChannelTableCommand"/> class
		/// </summary>
		/// <param name="isSet">Whether it is a SET command</param>
		public ChannelTableCommand(bool isSet = false) : base(BaseCommandName, isSet ? ActionType.Set : ActionType.Get) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ChannelTableCommand"/> class
		/// </summary>
		/// <param name="command">Command object</param>
		/// <param name="bytes">PayloadType</param>
		public ChannelTableCommand(ChannelTableCommand command, byte[] bytes) : base(command, bytes) {
		}

		/// <summary>
		/// Gets the channel value
		/// </summary>
		/// <param name="nth">Channels. 1 ch is 0, 2 ch is 1, 3 ch is 2, 4 ch is 3</param>
		/// <returns>Channel Value</returns>
		private int GetChannelValue(int nth) {
			if(nth < 0 || ValidChannelTableValueCount <= nth) return UndefinedChannelValue;
			var str = ChannelTable;
			if(str == string.Empty) return UndefinedChannelValue;

			var splitArray = str.Split(ValueSeparator);
			var value = 0;
			// A value that is not a decimal integer reads as 0, the same as undefined, so a real
			// channel 0 cannot be told apart from a failed parse.
			if(int.TryParse(splitArray[nth], out value) == false) {
				return UndefinedChannelValue;
			}

			return value;
		}

		/// <summary>
		/// Method to generate the get commands
		/// </summary>
		/// <returns>Command bytes</returns>
		public static byte[] GenerateGetCommandBytes() {
			return Encoding.ASCII.GetBytes(GetCommandHeader + BaseCommandName + TerminatedCode.CRLF.ToCodeString());
		}

		/// <summary>
		/// Method to generate the set commands
		/// </summary>
		/// <param name="channel1Value">Channel1 value</param>
		/// <param name="channel2Value">Channel2 value</param>
		/// <param name="channel3Value">Channel3 value</param>
		/// <param name="channel4Value">Channel4 value</param>
		/// <returns>Command bytes</returns>
		public static byte[] GenerateSetCommandBytes(int channel1Value, int channel2Value, int channel3Value, int channel4Value) {
			// Channels are written as decimal values separated by commas, for example
			// "@ChannelTable 1,2,3,4\r\n".
			return Encoding.ASCII.GetBytes($"{SetCommandHeader}{BaseCommandName}{CommandValueSeparationCode.Space.ToCodeString()}{channel1Value},{channel2Value},{channel3Value},{channel4Value}{TerminatedCode.CRLF.ToCodeString()}");
		}
	}
}
