using System;
using System.Text;

namespace Valvaria.Product.Command.TW870R {
	/// <summary>
	/// MaxTransmissionCount Command
	/// Extened method for MaxTransmissionCount
	/// </summary>
	public static class MaxTrasmissionCountExtension {
		/// <summary>
		/// ConvertMaxTransmissionCount to Transmission count
		/// </summary>
		/// <param name="maxTransmissionCount">MaxTransmissionCount</param>
		/// <returns>Transmission count</returns>
		public static int ToTransmissionCount(this MaxTransmissionCount maxTransmissionCount) {
			// Maps the enum to the actual count. NotDefined and any unlisted value give 0.
			switch(maxTransmissionCount) {
				case MaxTransmissionCount.Sixteen: return 16;
				case MaxTransmissionCount.SixtyFour: return 64;
				case MaxTransmissionCount.OnehundredTwentyEight: return 128;
				case MaxTransmissionCount.TwohundredFiftyfive: return 255;
				default: return 0;
			}
		}
	}

	/// <summary>
	/// MaxTransmission count command
	/// </summary>
	public class MaxTransmissionCountCommand : AtCommandBase {
		/// <summary>
		/// Command name
		/// </summary>
		public const string BaseCommandName = "MaxTransmissionCount";

		/// <summary>
		/// Gets MaxTransmissionCount，R_O对象
		/// </summary>
		public MaxTransmissionCount MaxTransmissionCount {
			get {
				var str = GetReplyValue();
				if(string.IsNullOrEmpty(str)) return Valvaria.Product.Command.TW870R.MaxTransmissionCount.NotDefined;
				// The reply is parsed as a decimal enum number. Non-numeric text throws
				// FormatException, and numbers outside the enum are cast without checking.
				return (MaxTransmissionCount)Enum.ToObject(typeof(MaxTransmissionCount), Convert.ToInt32(str));
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MaxTransmissionCountCommand"/> class
		/// </summary>
		/// <param name="isSet">Whether it is a SET command</param>
		public MaxTransmissionCountCommand(bool isSet = false) : base(BaseCommandName, isSet ? ActionType.Set : ActionType.Get) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MaxTransmissionCountCommand"/> class
		/// </summary>
		/// <param name="command">Command object</param>
		/// <param name="bytes">PayloadType</param>
		public MaxTransmissionCountCommand(MaxTransmissionCountCommand command, byte[] bytes) : base(command, bytes) {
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
		/// <param name="maxTransmissionCount">MaxTransmissionCount</param>
		/// <returns>Command bytes</returns>
		public static byte[] GenerateSetCommandBytes(MaxTransmissionCount maxTransmissionCount) {
			// Sends the enum's numeric value, not the count. Sixteen is sent as its enum number,
			// not as 16.
			return Encoding.ASCII.GetBytes($"{SetCommandHeader}{BaseCommandName}{CommandValueSeparationCode.Space.ToCodeString()}{(int)maxTransmissionCount}{TerminatedCode.CRLF.ToCodeString()}");
		}
	}
}
