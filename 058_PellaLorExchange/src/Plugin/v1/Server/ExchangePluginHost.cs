/*
 * Sends mail that the plugin framework hands to this host through the local Exchange server.
 * Incoming mail is sent unchanged, while outgoing mail is cloned, given a unique processing ID
 * header and then sent. The server directory is looked up on first use and cached in a field. Any
 * failure is logged when logging is enabled and reported as false instead of being thrown.
 */
using System;
using System.Security;

namespace PellaLor.Exchange.Plugin.v1.Server
{
	sealed class ExchangePluginHost : PellaLor.Enterprise.Plugin.v1.Server.EnterprisePluginHost<UserDirectory.IExchangeUserDirectory, UserDirectory.IExchangeUser>
	{
		#region Private Attributes

			/// <summary>
			/// Stays null until the first ProcessMailInternal call, which resolves and stores it.
			/// </summary>
			private Platform.Exchange.Server.ServerDirectory _exchangeServerDirectory;

		#endregion //Private Attributes

		#region Public Methods

				public ExchangePluginHost()
					: base()
				{
				}

		#endregion //Public Methods

		#region Overridings

			/// <summary>
			/// This is the implementation of the common
			/// "Proccess mail for applicable recipients" stage
			/// </summary>
			/// <param name="processType">Which mail processing have to be performed</param>
			protected override bool ProcessMailInternal(Common.Plugin.v1.Server.PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, Common.Plugin.v1.IPluginMail mail, object sender)
			{
				bool retVal = false;
					Common.Plugin.v1.IPluginMail mailCopy = null;

				try
				{
					if (_exchangeServerDirectory == null)
					{
						_exchangeServerDirectory = Common.Datatypes.ObjectContainer.ResolveSingleton<Platform.Exchange.Server.ServerDirectory>(true);
					}

					var exchangeServer = _exchangeServerDirectory.LocalExchangeServer;
					if (exchangeServer != null)
					{
						// Incoming is tested first, so a value with both flags set is handled as
						// incoming only. If neither flag is set, nothing is sent and false is
						// returned.
						if ((processType & Common.Plugin.v1.Server.PluginHostCallbackProcessingTypeEnum.ProcessIncomingMail) == Common.Plugin.v1.Server.PluginHostCallbackProcessingTypeEnum.ProcessIncomingMail)
						{
							retVal = exchangeServer.SendEmail(mail, fromEmailAddress, toEmailAddresses);
						}
						else if ((processType & Common.Plugin.v1.Server.PluginHostCallbackProcessingTypeEnum.ProcessOutgoingMail) == Common.Plugin.v1.Server.PluginHostCallbackProcessingTypeEnum.ProcessOutgoingMail)
						{
							// The header goes on a copy, so the caller's mail object is never
							// changed by this method.
							mailCopy = mail.Clone() as Common.Plugin.v1.IPluginMail;
							string headerName = null;
							string headerValue = null;

							if (Enterprise.Platform.IIS.SMTP.EngineStateVerificator.GetUniqueProcessingIDHeaderData(out headerName, out headerValue))
							{
								mailCopy.AllHeaders.Add(
									new Common.Net.Mail.Mime.MailHeaderItem(headerName, headerValue));

								retVal = exchangeServer.SendEmail(mailCopy, fromEmailAddress, toEmailAddresses);
							}
							else
							{
								// Thrown only to reach the catch below, which logs it and returns
								// false.
								throw new Exception("Unable to obtain UniqueProcessingID");
							}
						}
					}
					else
					{
						throw new Exception("No local Exchange Server instance");
					}
				}
				catch (Exception ex)
				{
					if (Common.Diagnostics.ExceptionLog.Enabled)
						Common.Diagnostics.ExceptionLog.Publish(ex);

					retVal = false;
				}
				finally
				{
					// Runs whether sending succeeded or threw, so the copy is always released.
					if (mailCopy != null)
						mailCopy.Dispose();

					mailCopy = null;
				}

				return retVal;
			}

			public override bool HasValidLicense
			{
				get
				{
                    return ExchangeEngine.Current.HasValidLicense;
				}
			}

			public override string[] PluginPath
			{
				get
				{
					return Common.Configuration.PluginPaths;
				}
			}

		#endregion //Overridings
	}
}
