using System.IO;

using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Platform;
using PellaLor.Common.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.UserDirectory;


namespace PellaLor.MailGateway
{
	/// <summary>
	/// Provides configuration for PellaLor Mail Gateway.
	/// </summary>
	public static class MailGatewayConfiguration
	{
		/// <summary>
		/// Provides a value that indicates whether this build supports specifying multiple mail directions.
		/// </summary>
		public const bool SUPPORTS_MULTIPLE_MAILDIRECTIONS = true;

		private static MailDirectionEnum[] InitializeSupportedMailDirections()
		{
			// All three directions are allowed, in line with SUPPORTS_MULTIPLE_MAILDIRECTIONS
			// being true.
			return new MailDirectionEnum[] { MailDirectionEnum.Inbound, MailDirectionEnum.Outbound, MailDirectionEnum.Bidirectional };
		}

		/// <summary>
		/// Gets the supported mail directions of the plug-ins.
		/// </summary>
		public static readonly MailDirectionEnum[] SupportedMailDirections = InitializeSupportedMailDirections();

		/// <summary>
		/// Provides the login type.
		/// </summary>
		/// <remarks>Configuration can change at any time.</remarks>
		public static EnterpriseLoginTypeEnum LoginType
		{
			get
			{
				// None means "not loaded yet". The file is read only while the cache holds None,
				// so one successful read is cached until the setter changes it.
				if (_loginType == EnterpriseLoginTypeEnum.None)
				{
					// The file name comes from the ConfigurationFile app setting and is resolved
					// against the configuration path.
					string configurationFile = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
					// When the file is missing, None is returned and the file is read again on the
					// next get.
					if (FileHelper.FileExists(configurationFile))
					{
						using (ConfigurationFileManager manager = new ConfigurationFileManager(configurationFile))
						{
							// Only the first UserDirectory section is used. A missing LoginType
							// entry defaults to Autodiscover, which also ends the None state.
							ConfigurationFileManager.ConfigurationFileSection section = manager.GetSection("UserDirectory")[0];
							_loginType = (EnterpriseLoginTypeEnum)section.GetByte("LoginType", (byte)EnterpriseLoginTypeEnum.Autodiscover);
						}
					}
				}

				return _loginType;
			}
			set
			{
				// The cache is updated before the file is written, so the new value takes effect
				// here even if writing fails. Unlike the getter, the setter does not check that
				// the file exists first.
				_loginType = value;

				string configurationFile = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
				using (ConfigurationFileManager manager = new ConfigurationFileManager(configurationFile))
				{
					ConfigurationFileManager.ConfigurationFileSection section = manager.GetSection("UserDirectory")[0];
					section.SetValue("LoginType", (byte)_loginType);
				}
			}
		}

		/// <summary>
		/// Holds the cached login type.
		/// </summary>
		private static EnterpriseLoginTypeEnum _loginType = EnterpriseLoginTypeEnum.None;
	}
}
