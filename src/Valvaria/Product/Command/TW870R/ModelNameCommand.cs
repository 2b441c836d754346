using System.Text;

namespace Valvaria.Product.Command.TW870R {
	/// <summary>
	/// ModelName Command
	/// </summary>
	public class ModelNameCommand : AtCommandBase {
		/// <summary>
		/// Command name
		/// </summary>
		public const string BaseCommandName = "ModelName";

		/// <summary>
		/// Gets model name，R_O对象
		/// </summary>
		public string ModelName {
			get {
				var str = GetReplyValue();
				// An absent or empty reply gives an empty string.
				if(str.Length == 0) return string.Empty;

				return str;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelNameCommand"/> class
		/// </summary>
		public ModelNameCommand() : base(BaseCommandName, ActionType.Get) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelNameCommand"/> class
		/// </summary>
		/// <param name="command">Command object</param>
		/// <param name="bytes">PayloadType</param>
		public ModelNameCommand(ModelNameCommand command, byte[] bytes) : base(command, bytes) {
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
