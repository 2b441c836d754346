using System;
using System.Linq;
using System.Text;
using Valvaria.IO;

namespace Valvaria.Product.Command {
	/// <summary>
	/// Class including AT commands
	/// </summary>
	public class AtCommandBase : StreamFormat {
		/// <summary>
		/// Common Command
		/// Should be "@"
		/// Indicates that the @ header must be included at the beginning of the command
		/// The easiest way to deal with it in the entire system is to simply add "@"
		/// Therefore, in the supplied command class, it is later set to not be included
		/// </summary>
		public static readonly string CommonHeaderString = "@";

		/// <summary>
		/// Set command header string
		/// </summary>
		protected static readonly string SetCommandHeader = CommonHeaderString + AtCommandEnumExtension.ToCodeString(ActionType.Set);

		/// <summary>
		/// Get command header string
		/// </summary>
		protected static readonly string GetCommandHeader = CommonHeaderString + AtCommandEnumExtension.ToCodeString(ActionType.Get);

		/// <summary>
		/// One-sided command header string
		/// </summary>
		protected static readonly string OneSidedCommandHeader = CommonHeaderString + AtCommandEnumExtension.ToCodeString(ActionType.Notify);

		/// <summary>
		/// Command Separator string
		/// </summary>
		protected static readonly string CommandSeparator = AtCommandEnumExtension.ToCodeString(CommandValueSeparationCode.Space);//スペースを含む、ヘッダ文字列と基本コマンドの区切りコード

		/// <summary>
		/// Command agrument separator string
		/// </summary>
		protected static readonly string ArgumentSeparetor = ",";//引数の区切りコード

		/// <summary>
		/// Command Error header
		/// </summary>
		protected static readonly byte[] ErrorHeaderBytes = { (byte)'E', (byte)'r', (byte)'r', (byte)'o', (byte)'r', (byte)'=' };

		/// <summary>
		/// Payload OK
		/// </summary>
		protected static readonly byte[] SetOkPayload = { (byte)'O', (byte)'K' };

		/// <summary>
		/// Gets command name，R_O对象
		/// </summary>
		public string CommandName { get; }

		/// <summary>
		/// Gets command string，R_O对象
		/// </summary>
		public string Command { get; }

		/// <summary>
		/// Gets break codes，R_O对象
		/// </summary>
		public byte[] BreakCode {
			get {
				// A new array is built on each call, so changes made by a caller do not persist.
				return CommandTerminatedCode.ToBytes();
			}
		}

		/// <summary>
		/// Returns whether the command is a Get command，R_O对象
		/// </summary>
		public bool IsGet {
			get {
				return CommandActionType == ActionType.Get;
			}
		}

		/// <summary>
		/// Returns the byte array when reply，R_O对象
		/// </summary>
		public byte[] Bytes { get; }

		/// <summary>
		/// Gets action type，R_O对象
		/// </summary>
		public ActionType CommandActionType { get; }

		/// <summary>
		/// Gets separation code，R_O对象
		/// </summary>
		public CommandValueSeparationCode SeparationCode { get; }

		/// <summary>
		/// Gets terminated code，R_O对象
		/// </summary>
		public TerminatedCode CommandTerminatedCode { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AtCommandBase"/> class
		/// </summary>
		/// <param name="baseCommandName">Command name</param>
		/// <param name="actionType">Action Type</param>
		/// <param name="separationCode">Separation code</param>
		/// <param name="terminatedCode">Terminated code</param>
		/// <param name="useStrictMatching">Whether to use strict matching</param>
		public AtCommandBase(string baseCommandName, ActionType actionType = ActionType.Set, CommandValueSeparationCode separationCode = CommandValueSeparationCode.Space, TerminatedCode terminatedCode = TerminatedCode.CRLF, bool useStrictMatching = true)
			: base(CommonHeaderString + AtCommandEnumExtension.ToCodeString(actionType) + baseCommandName, AtCommandEnumExtension.ToBytes(terminatedCode)) {
			CommandName = baseCommandName;
			CommandActionType = actionType;
			SeparationCode = separationCode;
			CommandTerminatedCode = terminatedCode;
			Command = CommonHeaderString + AtCommandEnumExtension.ToCodeString(CommandActionType) + baseCommandName;
			Bytes = new byte[] { };

			// With strict matching the frame must have a separator after the command name. For
			// example "@?Version 1" matches, while "@?VersionX" does not match a Version command.
			// Separation code None has no separator to require.
			if(useStrictMatching && separationCode != CommandValueSeparationCode.None) SetUseSeparatorBetweenStartBytesAndPayload(true, AtCommandEnumExtension.ToBytes(separationCode));//@Command + スペース＝値と見做す（@CommandXXXのような形ではマッチしないようにする）
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AtCommandBase"/> class
		/// </summary>
		/// <param name="commandBase">Command object</param>
		/// <param name="commandBytes">Byte array to be used as a command</param>
		public AtCommandBase(AtCommandBase commandBase, byte[] commandBytes) :
			this(commandBase.CommandName, commandBase.CommandActionType, commandBase.SeparationCode, commandBase.CommandTerminatedCode) {
			// Bytes holds a received reply. The reply getters below all depend on it being
			// non-empty.
			Bytes = commandBytes;
		}

		/// <summary>
		/// Returns the command string
		/// </summary>
		/// <returns>Command string</returns>
		public override string ToString() {
			return Command;
		}

		/// <summary>
		/// Method to generate commands
		/// </summary>
		/// <returns>Command string</returns>
		public string GenerateCommandString(string argumentString = "") {
			return GenerateCommandString(CommandName, CommandActionType, SeparationCode, CommandTerminatedCode, argumentString);
		}

		/// <summary>
		/// Method to generate "get" commands
		/// </summary>
		/// <returns>Command string</returns>
		public string GenerateGetCommandString(string argumentString = "") {
			return GenerateCommandString(CommandName, ActionType.Get, SeparationCode, CommandTerminatedCode, argumentString);
		}

		/// <summary>
		/// Method to generate "set" commands
		/// </summary>
		/// <returns>Command string</returns>
		public string GenerateSetCommandString(string argumentString = "") {
			return GenerateCommandString(CommandName, ActionType.Set, SeparationCode, CommandTerminatedCode, argumentString);
		}

		/// <summary>
		/// Method to generate commands
		/// </summary>
		/// <returns>Command string</returns>
		public byte[] GenerateCommandBytes(string argumentString = "") {
			var str = GenerateCommandString(argumentString);
			return Encoding.ASCII.GetBytes(str);
		}

		/// <summary>
		/// Method to generate "get" commands
		/// </summary>
		/// <returns>Command string</returns>
		public byte[] GenerateGetCommandBytes(string argumentString = "") {
			var str = GenerateGetCommandString(argumentString);
			return Encoding.ASCII.GetBytes(str);
		}

		/// <summary>
		/// Method to generate "set" commands
		/// </summary>
		/// <returns>Command string</returns>
		public byte[] GenerateSetCommandBytes(string argumentString = "") {
			var str = GenerateSetCommandString(argumentString);
			return Encoding.ASCII.GetBytes(str);
		}

		/// <summary>
		/// Gets the error code
		/// </summary>
		/// <returns>Error code</returns>
		public string GetErrorCode() {
			/*
			Error=000<CR><LF>
			*/

			if(Bytes.Length == 0) return string.Empty;

			// This parses from the "Error=" header up to the break code. For example
			// "Error=012\r\n" yields "012".
			var front = new StreamConverter(new StreamFormat(ErrorHeaderBytes, BreakCode, 0));
			front.Write(Bytes);

			var list = front.GetList();
			front.Flush();

			if(list.Count == 0) return string.Empty;

			// Skips the six header bytes and takes three digits. A shorter code gives fewer
			// characters.
			var bytes = list[0].Bytes.Skip(6).Take(3).ToArray();
			return Encoding.ASCII.GetString(bytes);
		}

		/// <summary>
		/// Gets the replay
		/// </summary>
		/// <returns>Reply value</returns>
		public string GetReplyValue() {
			if(Bytes.Length == 0) return string.Empty;
			return Encoding.ASCII.GetString(GetReplyBytes());
		}

		/// <summary>
		/// Method to get the reply as a byte array
		/// </summary>
		/// <returns>Reply byte array</returns>
		public byte[] GetReplyBytes() {
			if(Bytes.Length == 0) return new byte[] { };
			// Strips the command text and separator from the front, and the break code from the
			// end. For example "@?Version 1.0\r\n" gives "1.0". The front skip always counts the
			// separator, even when the separation code is None.
			return Bytes.Skip(Command.Length + AtCommandEnumExtension.ToCodeString(SeparationCode).Length).Reverse().Skip(BreakCode.Length).Reverse().ToArray();
		}

		/// <summary>
		/// Checks whether the last command was successfully executed
		/// </summary>
		/// <returns>True if the reply is OK</returns>
		public bool IsCommandSuccessfully() {
			// Success means the reply is exactly "OK". An empty Bytes never counts as success.
			return GetReplyBytes().SequenceEqual(SetOkPayload);
		}

		/// <summary>
		/// Method to generate commands
		/// </summary>
		/// <returns>Command string</returns>
		protected static string GenerateCommandString(string commandName, ActionType actionType, CommandValueSeparationCode separationCode, TerminatedCode terminatedCode, string argumentString = "") {
			// The separator is added only when there is an argument, so get commands end directly
			// in the terminator. For example Get plus Version gives "@?Version\r\n".
			return CommonHeaderString + AtCommandEnumExtension.ToCodeString(actionType)
				 + commandName
				 + (argumentString == string.Empty ? "" : AtCommandEnumExtension.ToCodeString(separationCode))
				 + argumentString + AtCommandEnumExtension.ToCodeString(terminatedCode);
		}

		/// <summary>
		/// Action Type
		/// </summary>
		public enum ActionType {
			/// <summary>
			/// Set
			/// </summary>
			Set,

			/// <summary>
			/// Get
			/// </summary>
			Get,

			/// <summary>
			/// Notify
			/// </summary>
			Notify,
		}

		/// <summary>
		/// Command separation code
		/// </summary>
		public enum CommandValueSeparationCode {
			/// <summary>
			/// None
			/// </summary>
			None,

			/// <summary>
			/// Space
			/// </summary>
			Space,
		}

		/// <summary>
		/// Terminated Code
		/// </summary>
		public enum TerminatedCode {
			/// <summary>
			/// Enter（CR）
			/// </summary>
			CR,

			/// <summary>
			/// Linefeed（LF）
			/// </summary>
			LF,

			/// <summary>
			/// Enter and line feed（CR and LF）
			/// </summary>
			CRLF,

			/// <summary>
			/// Colon
			/// </summary>
			Colon,
		}
	}
}
