using System;

namespace PellaLor.Enterprise.Core
{
	/// <summary>
	/// Encapsulate Core return codes..
	/// </summary>
	internal class CoreReturnCodesEnum
	{
		/// <summary>
		/// Function executed as expected.
		/// </summary>
		public const uint SFSG_GENERIC_SUCCESS = 0x00000000;

		/// <summary>
		/// General failure.
		/// </summary>
		public const uint SFSG_GENERIC_ERROR = 0x00000001;

		/// <summary>
		/// Out of memory.
		/// </summary>
		public const uint SFSG_GENERIC_OUT_OF_MEMORY = 0x00000002;

		/// <summary>
		/// Buffer too small.
		/// </summary>
		public const uint SFSG_GENERIC_BUFFER_TOO_SMALL = 0x00000003;

		/// <summary>
		/// Record not valid.
		/// </summary>
		public const uint SFSG_GENERIC_RECORD_NOT_VALID = 0x00000004;

		/// <summary>
		/// Function parameter not valid.
		/// </summary>
		public const uint SFSG_GENERIC_PARAMETER_NOT_VALID = 0x00000005;

		/// <summary>
		/// File not found.
		/// </summary>
		public const uint SFSG_GENERIC_FILE_NOT_FOUND = 0x00000006;

		/// <summary>
		/// Engine module not loaded.
		/// </summary>
		public const uint SFSG_ENGINE_MODULE_NOT_LOADED = 0x00010000;

		/// <summary>
		/// Engine not initialized.
		/// </summary>
		public const uint SFSG_ENGINE_NOT_INITIALIZED = 0x00010001;

		/// <summary>
		/// Engine already initialized.
		/// </summary>
		public const uint SFSG_ENGINE_ALREADY_INITIALIZED = 0x00010002;

		/// <summary>
		/// Engine shutting down.
		/// </summary>
		public const uint SFSG_ENGINE_SHUTTING_DOWN = 0x00010003;

		/// <summary>
		/// Engine update not available.
		/// </summary>
		public const uint SFSG_ENGINE_UPDATE_NOT_AVAILABLE = 0x00010004;

		/// <summary>
		/// Engine update not compatible.
		/// </summary>
		public const uint SFSG_ENGINE_UPDATE_NOT_COMPATIBLE = 0x00010005;

		/// <summary>
		/// Engine update not authentic.
		/// </summary>
		public const uint SFSG_ENGINE_UPDATE_NOT_AUTHENTIC = 0x00010006;

		/// <summary>
		/// Engine update already in progress.
		/// </summary>
		public const uint SFSG_ENGINE_UPDATE_IN_PROGRESS = 0x00010007;

		/// <summary>
		/// Engine update source unable to be accessed.
		/// </summary>
		public const uint SFSG_ENGINE_UPDATE_SOURCE_FAILURE = 0x00010008;

		/// <summary>
		/// Engine update destination unable to be accessed.
		/// </summary>
		public const uint SFSG_ENGINE_UPDATE_DESTINATION_FAILURE = 0x00010009;

		/// <summary>
		/// Session MIME depth exceeded.
		/// </summary>
		public const uint SFSG_SESSION_MIME_DEPTH_EXCEEDED = 0x00020000;

		/// <summary>
		/// Session handle not valid.
		/// </summary>
		public const uint SFSG_SESSION_HANDLE_NOT_VALID = 0x00020001;

		/// <summary>
		/// Session handle in use.
		/// </summary>
		public const uint SFSG_SESSION_HANDLE_IN_USE = 0x00020002;

		/// <summary>
		/// Spam module not loaded.
		/// </summary>
		public const uint SFSG_SPAM_MODULE_NOT_LOADED = 0x00030000;

		/// <summary>
		/// No community server group exists.
		/// </summary>
		public const uint SFSG_SPAM_COMMUNITY_NO_SERVER_GROUP = 0x00030001;

		/// <summary>
		/// Community discovery pending.
		/// </summary>
		public const uint SFSG_SPAM_COMMUNITY_DISCOVERY_PENDING = 0x00030002;

		/// <summary>
		/// Community protocol error.
		/// </summary>
		public const uint SFSG_SPAM_COMMUNITY_PROTOCOL_ERROR = 0x00030003;

		/// <summary>
		/// Community datagram buffer too small.
		/// </summary>
		public const uint SFSG_SPAM_COMMUNITY_DATAGRAM_TRUNCATED = 0x00030004;

		/// <summary>
		/// Community operation timed out.
		/// </summary>
		public const uint SFSG_SPAM_COMMUNITY_TIMED_OUT = 0x00030005;

		/// <summary>
		/// Invalid credentials.
		/// </summary>
		public const uint SFSG_SPAM_COMMUNITY_INVALID_CREDENTIALS = 0x00030006;

		/// <summary>
		/// Virus module not loaded.
		/// </summary>
		public const uint SFSG_VIRUS_MODULE_NOT_LOADED = 0x00040000;

		/// <summary>
		/// Language module not loaded.
		/// </summary>
		public const uint SFSG_LANGUAGE_MODULE_NOT_LOADED = 0x00050000;

		/// <summary>
		/// Prevents instantiation.
		/// </summary>
		private CoreReturnCodesEnum()
		{
		}
	}	// CoreReturnCodesEnum
}	// PellaLor.Enterprise.Core
