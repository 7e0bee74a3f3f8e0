/*
 * Lists the numeric return codes of the native library and turns them into their names for log
 * messages. The codes are grouped by range: generic codes start at 0, engine codes at 65536
 * (0x10000), session codes at 131072 (0x20000), spam at 196608 (0x30000), virus at 262144
 * (0x40000) and language at 327680 (0x50000). CommunityCore compares native results against these
 * constants and passes failures to TranslateErrorCode when it builds exception text.
 */
namespace PellaLor.Common.Core
{
	using System.Runtime.InteropServices;

	#region CoreReturnCodesEnum class
	/// <summary>
	/// Plain uint constants are used instead of an enum so they compare directly with the uint
	/// values the native functions return.
	/// </summary>
	[ComVisible(false)]
	internal static class CoreReturnCodesEnum
	{
		// ---
		// Generic PellaLor Core return codes
		// ---
		public const uint SFSG_GENERIC_SUCCESS					=	0;
		/// <summary>
		/// Generic codes run from 0 to 6; only 0 means success anywhere in CommunityCore.
		/// </summary>
		public const uint SFSG_GENERIC_ERROR					=	1;
		public const uint SFSG_GENERIC_OUT_OF_MEMORY			=	2;
		public const uint SFSG_GENERIC_BUFFER_TOO_SMALL			=	3;
		public const uint SFSG_GENERIC_RECORD_NOT_VALID			=	4;
		public const uint SFSG_GENERIC_PARAMETER_NOT_VALID		=	5;
		public const uint SFSG_GENERIC_FILE_NOT_FOUND			=	6;

		// ---
		// SFSG engine specific return codes
		// ---
		public const uint SFSG_ENGINE_MODULE_NOT_LOADED			=	65536;
		/// <summary>
		/// Engine codes are 65536 plus a small offset, 0 to 9.
		/// </summary>
		public const uint SFSG_ENGINE_NOT_INITIALIZED			=	65537;
		public const uint SFSG_ENGINE_ALREADY_INITIALIZED		=	65538;
		public const uint SFSG_ENGINE_SHUTTING_DOWN				=	65539;
		public const uint SFSG_ENGINE_UPDATE_NOT_AVAILABLE		=	65540;
		public const uint SFSG_ENGINE_UPDATE_NOT_COMPATIBLE		=	65541;
		public const uint SFSG_ENGINE_UPDATE_NOT_AUTHENTIC		=	65542;
		public const uint SFSG_ENGINE_UPDATE_IN_PROGRESS		=	65543;
		public const uint SFSG_ENGINE_UPDATE_SOURCE_FAILURE		=	65544;
		public const uint SFSG_ENGINE_UPDATE_DESTINATION_FAILURE=	65545;

		// ---
		// SFSG session specific return codes
		// ---
		public const uint SFSG_SESSION_MIME_DEPTH_EXCEEDED		=	131072;
		/// <summary>
		/// Session codes are 131072 plus an offset, 0 to 2.
		/// </summary>
		public const uint SFSG_SESSION_HANDLE_NOT_VALID			=	131073;
		public const uint SFSG_SESSION_HANDLE_IN_USE			=	131074;

		// ---
		// SFSG spam engine specific return codes
		// ---
		public const uint SFSG_SPAM_MODULE_NOT_LOADED			=	196608;
		/// <summary>
		/// Spam codes are 196608 plus an offset, 0 to 6. Classify treats offsets 3, 4 and 5 as
		/// usable answers, and offset 6 as a logged credentials problem.
		/// </summary>
		public const uint SFSG_SPAM_COMMUNITY_NO_SERVER_GROUP	=	196609;
		public const uint SFSG_SPAM_COMMUNITY_DISCOVERY_PENDING	=	196610;
		public const uint SFSG_SPAM_COMMUNITY_PROTOCOL_ERROR	=	196611;
		public const uint SFSG_SPAM_COMMUNITY_DATAGRAM_TRUNCATED=	196612;
		public const uint SFSG_SPAM_COMMUNITY_TIMED_OUT			=	196613;
		/// <summary>
		/// Classify logs this code as a warning without throwing.
		/// </summary>
		public const uint SFSG_SPAM_COMMUNITY_INVALID_CREDENTIALS=	196614;

		// ---
		// SFSG virus engine specific return codes
		// ---
		public const uint SFSG_VIRUS_MODULE_NOT_LOADED			=	262144;

		// ---
		// SFSG language engine specific return codes
		// ---
		public const uint SFSG_LANGUAGE_MODULE_NOT_LOADED		=	327680;

		/// <summary>
		/// Returns the constant's name for each known code. Any other value becomes "Unknown" with
		/// eight uppercase hex digits, so 196615 gives "Unknown (00030007)".
		/// </summary>
		public static string TranslateErrorCode(uint errorCode)
		{
			switch(errorCode)
			{
				// ---
				// Generic PellaLor Core return codes
				// ---
				case SFSG_GENERIC_SUCCESS:						return "SFSG_GENERIC_SUCCESS";
				case SFSG_GENERIC_ERROR:						return "SFSG_GENERIC_ERROR";
				case SFSG_GENERIC_OUT_OF_MEMORY:				return "SFSG_GENERIC_OUT_OF_MEMORY\t";
				case SFSG_GENERIC_BUFFER_TOO_SMALL:				return "SFSG_GENERIC_BUFFER_TOO_SMALL";
				case SFSG_GENERIC_RECORD_NOT_VALID:				return "SFSG_GENERIC_RECORD_NOT_VALID";
				case SFSG_GENERIC_PARAMETER_NOT_VALID:			return "SFSG_GENERIC_PARAMETER_NOT_VALID";
				case SFSG_GENERIC_FILE_NOT_FOUND:				return "SFSG_GENERIC_FILE_NOT_FOUND";

				// ---
				// SFSG engine specific return codes
				// ---
				case SFSG_ENGINE_MODULE_NOT_LOADED:				return "SFSG_ENGINE_MODULE_NOT_LOADED";
				case SFSG_ENGINE_NOT_INITIALIZED:				return "SFSG_ENGINE_NOT_INITIALIZED";
				case SFSG_ENGINE_ALREADY_INITIALIZED:			return "SFSG_ENGINE_ALREADY_INITIALIZED";
				case SFSG_ENGINE_SHUTTING_DOWN:					return "SFSG_ENGINE_SHUTTING_DOWN";
				case SFSG_ENGINE_UPDATE_NOT_AVAILABLE:			return "SFSG_ENGINE_UPDATE_NOT_AVAILABLE";
				case SFSG_ENGINE_UPDATE_NOT_COMPATIBLE:			return "SFSG_ENGINE_UPDATE_NOT_COMPATIBLE";
				case SFSG_ENGINE_UPDATE_NOT_AUTHENTIC:			return "SFSG_ENGINE_UPDATE_NOT_AUTHENTIC";
				case SFSG_ENGINE_UPDATE_IN_PROGRESS:			return "SFSG_ENGINE_UPDATE_IN_PROGRESS";
				case SFSG_ENGINE_UPDATE_SOURCE_FAILURE:			return "SFSG_ENGINE_UPDATE_SOURCE_FAILURE";
				case SFSG_ENGINE_UPDATE_DESTINATION_FAILURE:	return "SFSG_ENGINE_UPDATE_DESTINATION_FAILURE";

				// ---
				// SFSG session specific return codes
				// ---
				case SFSG_SESSION_MIME_DEPTH_EXCEEDED:			return "SFSG_SESSION_MIME_DEPTH_EXCEEDED";
				case SFSG_SESSION_HANDLE_NOT_VALID:				return "SFSG_SESSION_HANDLE_NOT_VALID";
				case SFSG_SESSION_HANDLE_IN_USE:				return "SFSG_SESSION_HANDLE_IN_USE";

				// ---
				// SFSG spam engine specific return codes
				// ---
				case SFSG_SPAM_MODULE_NOT_LOADED:				return "SFSG_SPAM_MODULE_NOT_LOADED";
				case SFSG_SPAM_COMMUNITY_NO_SERVER_GROUP:		return "SFSG_SPAM_COMMUNITY_NO_SERVER_GROUP";
				case SFSG_SPAM_COMMUNITY_DISCOVERY_PENDING:		return "SFSG_SPAM_COMMUNITY_DISCOVERY_PENDING";
				case SFSG_SPAM_COMMUNITY_PROTOCOL_ERROR:		return "SFSG_SPAM_COMMUNITY_PROTOCOL_ERROR";
				case SFSG_SPAM_COMMUNITY_DATAGRAM_TRUNCATED:	return "SFSG_SPAM_COMMUNITY_DATAGRAM_TRUNCATED";
				case SFSG_SPAM_COMMUNITY_TIMED_OUT:				return "SFSG_SPAM_COMMUNITY_TIMED_OUT";
				case SFSG_SPAM_COMMUNITY_INVALID_CREDENTIALS:	return "SFSG_SPAM_COMMUNITY_INVALID_CREDENTIALS";

				// ---
				// SFSG virus engine specific return codes
				// ---
				case SFSG_VIRUS_MODULE_NOT_LOADED:				return "SFSG_VIRUS_MODULE_NOT_LOADED";

				// ---
				// SFSG language engine specific return codes
				// ---
				case SFSG_LANGUAGE_MODULE_NOT_LOADED:			return "SFSG_LANGUAGE_MODULE_NOT_LOADED";
				// The X8 format zero-pads to eight hex digits, which keeps the range prefix
				// visible in the text.
				default:										return string.Format("Unknown ({0:X8})", errorCode);
			}
		}
	}
	#endregion
}
