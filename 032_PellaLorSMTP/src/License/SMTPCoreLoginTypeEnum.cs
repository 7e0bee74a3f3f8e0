/*
 * Adds three SMTP login types, valued 4 to 6, as shared static instances. ResolveType turns a byte
 * back into its instance, and any other byte gets a new instance whose description is "Resolved:"
 * followed by the number.
 */
using System;
using PellaLor.Common.License;

namespace PellaLor.SMTP.License
{
	/// <summary>
    /// Enum containing both core and service login types. Extension of CoreLoginTypeEnum
    /// </summary>
	public sealed class SMTPCoreLoginTypeEnum : CoreLoginTypeEnum
	{
		public static readonly CoreLoginTypeEnum
			SMTPEngine = new SMTPCoreLoginTypeEnum(4, "SMTP Server"),
			SMTPUser = new SMTPCoreLoginTypeEnum(5, "SMTP User"),
			SMTPToolbar = new SMTPCoreLoginTypeEnum(6, "SMTP User Toolbar");

		private SMTPCoreLoginTypeEnum(byte value, string description)
			: base(value, description)
		{
		}

		/// <summary>
		/// Being static and private, this hides the base method rather than overriding it, so only
		/// code in this class reaches it.
		/// </summary>
		private static new CoreLoginTypeEnum ResolveType(byte value)
		{
			switch (value)
			{
				case 4:
					return SMTPEngine;
				case 5:
					return SMTPUser;
				case 6:
					return SMTPToolbar;
				default:
					return new SMTPCoreLoginTypeEnum(value, Convert.ToString("Resolved:" + value));
			}
		}
	}
}
