using System;
using System.Text;

namespace Valvaria.Product.Command.TW870R {
	/// <summary>
	/// OperationMode command
	/// </summary>
	public class OperationModeCommand : AtCommandBase {
		/// <summary>
		/// Command name
		/// </summary>
		public const string BaseCommandName = "OperationMode";

		/// <summary>
		/// Gets OperateMode，R_O对象
		/// </summary>
		public OperationMode OperationMode {
			get {
				var str = GetReplyValue();
				if(string.IsNullOrEmpty(str)) return Valvaria.Product.Command.TW870R.OperationMode.NotDefined;
				// A non-numeric reply throws FormatException. Numbers outside the enum are cast
				// without checking.
				return (OperationMode)Enum.ToObject(typeof(OperationMode), Convert.ToInt32(str));
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OperationModeCommand"/> class
		/// </summary>
		public OperationModeCommand() : base(BaseCommandName, ActionType.Get) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OperationModeCommand"/> class
		/// </summary>
		/// <param name="command">Command object</param>
		/// <param name="bytes">PayloadType</param>
		public OperationModeCommand(OperationModeCommand command, byte[] bytes) : base(command, bytes) {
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
		/// <param name="operationMode">OperationMode</param>
		/// <returns>Command bytes</returns>
		public static byte[] GenerateSetCommandBytes(OperationMode operationMode) {
			// The mode is sent as its decimal enum value, for example "@OperationMode 1\r\n".
			return Encoding.ASCII.GetBytes(SetCommandHeader + BaseCommandName + CommandValueSeparationCode.Space.ToCodeString() + (int)operationMode + TerminatedCode.CRLF.ToCodeString());
		}
	}
}
