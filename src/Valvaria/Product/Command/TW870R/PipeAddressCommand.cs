using System.Text;

namespace Valvaria.Product.Command.TW870R {
	/// <summary>
	/// PipeAddress command
	/// </summary>
	public class PipeAddressCommand : AtCommandBase {
		/// <summary>
		/// Command name
		/// </summary>
		public const string BaseCommandName = "PipeAddress";

		/// <summary>
		/// Gets pipe address，R_O对象
		/// </summary>
		public string PipeAddress {
			get {
				var addr = GetReplyValue();
				// The reply text is returned as received, and an empty reply gives an empty
				// string.
				if(addr.Length == 0) return string.Empty;

				return addr;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PipeAddressCommand"/> class
		/// </summary>
		public PipeAddressCommand() : base(BaseCommandName, AtCommandBase.ActionType.Get) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PipeAddressCommand"/> class
		/// </summary>
		/// <param name="command">Command object</param>
		/// <param name="bytes">PayloadType</param>
		public PipeAddressCommand(PipeAddressCommand command, byte[] bytes) : base(command, bytes) {
		}

		/// <summary>
		/// Method to generate the get commands
		/// </summary>
		/// <returns>Command bytes</returns>
		public static byte[] GenerateGetCommandBytes() {
			return Encoding.ASCII.GetBytes(GetCommandHeader + BaseCommandName + TerminatedCode.CRLF.ToCodeString());
		}
	}
}
