using System;
using System.Text;

namespace Valvaria.Product.Command.TW870R {
	/// <summary>
	/// Version command
	/// </summary>
	public class VersionCommand : AtCommandBase {
		/// <summary>
		/// Command name
		/// </summary>
		public const string BaseCommandName = "Version";

		/// <summary>
		/// Gets version，R_O对象
		/// </summary>
		public string Version {
			get {
				var str = GetReplyValue();
				if(str.Length == 0) return string.Empty;

				// The reply text is returned as received, and an empty reply gives an empty
				// string.
				return str;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VersionCommand"/> class
		/// </summary>
		public VersionCommand() : base(BaseCommandName, ActionType.Get) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VersionCommand"/> class
		/// </summary>
		/// <param name="command">Command object</param>
		/// <param name="bytes">PayloadType</param>
		public VersionCommand(VersionCommand command, byte[] bytes) : base(command, bytes) {
		}

		/// <summary>
		/// Method to generate the get commands
		/// </summary>
		/// <returns>Command bytes</returns>
		public static byte[] GenerateGetCommandBytes() {
			// This produces "@?Version" followed by CR LF, with no separator because there is no
			// argument.
			return Encoding.ASCII.GetBytes(GetCommandHeader + BaseCommandName + TerminatedCode.CRLF.ToCodeString());
		}
	}
}
