using System;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService {
	/// <summary>
	/// Constants for toolbar service
	/// </summary>
	internal static class ToolbarServiceConstants {
        /// <summary>
        /// Parsed once when the class is first used, so the string constant below must stay a valid
        /// Guid literal or the type fails to initialize.
        /// </summary>
        public static Guid MODULE_GUID = new Guid(SW_MODULE_GUID);
        /// <summary>
        /// PellaLor guid
        /// </summary>
        private const string SW_MODULE_GUID = "{5E250CA9-BD49-48ac-936E-BB2929BD1000}";
        /// <summary>
        /// Process toolbar command function name
        /// </summary>
        internal const string PROCESSTOOLBARCOMMAND_FUNTIONNAME = "ProcessToolbarCommand";
        /// <summary>
        /// Sibling entry point to the one above, looked up by this name rather than by a
        /// compile-time reference, so renaming it breaks the lookup.
        /// </summary>
        internal const string PROCESSTOOLBARCOMMAND_EXTENDED_FUNTIONNAME = "ProcessToolbarCommandExtended";
        /// <summary>
        /// Same name-based lookup as the function names above, used for the web proxy path.
        /// </summary>
        public const string PROCESSTOOLBARCOMMAND_WEBPROXY = "ProcessWebProxyToolbarCommand";
	}
}
