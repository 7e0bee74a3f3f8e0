/*
 * Picks the toolbar operations implementation for a user from the Exchange version of the user's
 * home server, which is found through the singleton ServerDirectory. Exchange 2000 and 2003 get
 * the ExOleDb implementation, and 2007 through 2019 get the EWS one. Each is built around the
 * mailbox interaction that the server instance returns for that user.
 */
using System;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Operations.EWS;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Operations.ExOleDb;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Common.Datatypes;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Operations
{
	/// <summary>
	/// Factory class for retrieving the toolbar service operations matching the server instance.
	/// </summary>
	internal static class ToolbarServiceOperationsFactory
	{
		internal static IToolbarServiceOperations Create(IExchangeUser user)
		{
			// A null server, a null mailbox interaction and any version missing from the switch
			// all fall through to the ArgumentException at the end.
			ExchangeServerInstance exchangeServerInstance = ObjectContainer.ResolveSingleton<ServerDirectory>(true).GetExchangeServer(user);
			if (exchangeServerInstance != null)
			{
				IMailboxInteraction mailboxInteraction = exchangeServerInstance.GetMailboxInteraction(user);
				if (mailboxInteraction != null)
				{
					switch (exchangeServerInstance.ExchangeVersion)
					{
                        case ExchangeServerVersionEnum.Exchange2000:
                        case ExchangeServerVersionEnum.Exchange2003:
                            {
                                return new ToolbarOperationsExOleDb(user, mailboxInteraction as IExOleDbInteraction);
                            }

                        case ExchangeServerVersionEnum.Exchange2007:
                        case ExchangeServerVersionEnum.Exchange2010:
						case ExchangeServerVersionEnum.Exchange2013:
						case ExchangeServerVersionEnum.Exchange2016:
						case ExchangeServerVersionEnum.Exchange2019:
                            {
                                // The as cast yields null if the interaction is not an
                                // IEWSInteraction, and that null is passed into the operations
                                // object rather than rejected here.
                                return new ToolbarOperationsEWS(user, mailboxInteraction as IEWSInteraction);
                            }
					}
				}

			}

			// The message names the user and home server even when the server was found and only
			// the interaction or version failed to match.
			throw new ArgumentException(string.Format("ToolbarServiceOperationsFactory.Create() : Failed to acquire Exchange server instance for user {0} ; {1}"
				, user.Username, user.ExchangeHomeServerName));
		}

	}
}
