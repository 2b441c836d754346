using System;
using System.Text;

namespace Valvaria.Product.Command {
	/// <summary>
	/// <see cref="AtCommandBase"/>Extension methods for enumerations used in
	/// </summary>
	public static class AtCommandEnumExtension {
		/// <summary>
		/// Code of Space
		/// </summary>
		public const byte SpaceByte = (byte)' ';

		/// <summary>
		/// Code of CR
		/// </summary>
		public const byte CrByte = 0x0D;

		/// <summary>
		/// Code of LF
		/// </summary>
		public const byte LfByte = 0x0A;

		/// <summary>
		/// Code of Question symbol
		/// </summary>
		public const byte QuestionByte = (byte)'?';

		/// <summary>
		/// Code of exclamation mark symbol
		/// </summary>
		public const byte ExclamationByte = (byte)'!';

		/// <summary>
		/// Code of colon symbol
		/// </summary>
		public const byte ColonByte = (byte)':';

		/// <summary>
		/// Convert the <see cref="AtCommandBase.CommandValueSeparationCode"/> to string
		/// </summary>
		/// <param name="commandValueSeparationCode">Command种类</param>
		/// <returns>String after transformation</returns>
		public static string ToCodeString(this AtCommandBase.CommandValueSeparationCode commandValueSeparationCode) {
			return Encoding.ASCII.GetString(commandValueSeparationCode.ToBytes());
		}

		/// <summary>
		/// Convert the <see cref="AtCommandBase.ActionType"/> to string
		/// </summary>
		/// <param name="prefixCode">Prefix Code</param>
		/// <returns>String after transformation</returns>
		public static string ToCodeString(this AtCommandBase.ActionType prefixCode) {
			return Encoding.ASCII.GetString(prefixCode.ToBytes());
		}

		/// <summary>
		/// Convert the <see cref="AtCommandBase.TerminatedCode"/> to string
		/// </summary>
		/// <param name="terminatedCode">Terminated Code</param>
		/// <returns>String after transformation</returns>
		public static string ToCodeString(this AtCommandBase.TerminatedCode terminatedCode) {
			return Encoding.ASCII.GetString(terminatedCode.ToBytes());
		}

		/// <summary>
		/// Convert the <see cref="AtCommandBase.ActionType"/> to byte array
		/// </summary>
		/// <param name="prefixCode">Prefix Code</param>
		/// <returns>Byte array after transformation</returns>
		public static byte[] ToBytes(this AtCommandBase.ActionType prefixCode) {
			switch(prefixCode) {
				// Set has no prefix character, so a Set command is "@" followed directly by the
				// name.
				case AtCommandBase.ActionType.Get: return new byte[] { QuestionByte };
				case AtCommandBase.ActionType.Notify: return new byte[] { ExclamationByte };
				// Set and any undefined value map to an empty prefix.
				default: return new byte[] { };
			}
		}

		/// <summary>
		/// Convert the <see cref="AtCommandBase.CommandValueSeparationCode"/> to byte array
		/// </summary>
		/// <param name="commandValueSeparationCode">Command种类</param>
		/// <returns>Byte array after transformation</returns>
		public static byte[] ToBytes(this AtCommandBase.CommandValueSeparationCode commandValueSeparationCode) {
			if(commandValueSeparationCode == AtCommandBase.CommandValueSeparationCode.Space) return new byte[] { SpaceByte };
			// None, and any value other than Space, produce no separator bytes.
			return new byte[] { };
		}

		/// <summary>
		/// Convert the <see cref="AtCommandBase.TerminatedCode"/> to byte array
		/// </summary>
		/// <param name="terminatedCode">Terminated Code</param>
		/// <returns>Byte array after transformation</returns>
		public static byte[] ToBytes(this AtCommandBase.TerminatedCode terminatedCode) {
			switch(terminatedCode) {
				case AtCommandBase.TerminatedCode.CR: return new byte[] { CrByte };
				case AtCommandBase.TerminatedCode.LF: return new byte[] { LfByte };
				case AtCommandBase.TerminatedCode.Colon: return new byte[] { ColonByte };
			}
			// CRLF and any value not listed above both map to CR LF.
			return new byte[] { CrByte, LfByte };
		}
	}
}
