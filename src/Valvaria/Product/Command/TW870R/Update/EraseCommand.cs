using System;

namespace Valvaria.Product.Command.TW870R.Update {
	/// <summary>
	/// Erase command
	/// </summary>
	[Obsolete("このクラスをStreamFormatとして使用することは非推奨です。思わぬ動作をする可能性があります")]
	public class EraseCommand : UpdateCommandBase {
		/// <summary>
		/// Command code
		/// </summary>
		public static readonly byte DefinedCommandCode = 0x10;

		/// <summary>
		/// Request command data length after the command code
		/// </summary>
		private static readonly int RequestCommandAfterCommandCodeLength = UpdateCommandBase.CRCLength;

		/// <summary>
		/// Response command data length after the command code
		/// </summary>
		private static readonly int ReponseCommandAfterCommandCodeLength = UpdateCommandBase.StatusCodeLength + UpdateCommandBase.CRCLength;

		/// <summary>
		/// Gets whether it was successful，R_O对象
		/// </summary>
		public bool IsSuccessfully {
			get {
				// Success needs both a valid frame and the valid status code. A request-shaped
				// frame has no status field.
				return IsValid && StatusCode == ValidStatusCodeValue;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EraseCommand"/> class
		/// </summary>
		/// <param name="isRequest">Whether it is a request command data length</param>
		public EraseCommand(bool isRequest = false) : base(DefinedCommandCode, isRequest ? RequestCommandAfterCommandCodeLength : ReponseCommandAfterCommandCodeLength) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EraseCommand"/> class
		/// </summary>
		/// <param name="eraseCommand">Command object</param>
		/// <param name="datas">PayloadType</param>
		public EraseCommand(EraseCommand eraseCommand, byte[] datas) : base(DefinedCommandCode, eraseCommand.AfterEndBytesLength, datas) {
		}

		/// <summary>
		/// Method to generate commands
		/// </summary>
		/// <param name="payload">Payload byte array</param>
		/// <returns>Generated command</returns>
		public static byte[] GenerateCommandBytes(byte[] payload) {
			return GenerateCommandBytes(DefinedCommandCode, payload);
		}
	}
}
