/*
 * Chooses the mailbox-access implementation of the move-to-folder operations from the Exchange
 * version of the relevant user's server, and holds the junk-email move stamp map that all
 * instances share.
 */
using System;
using PellaLor.Common.Datatypes;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Operations
{
    internal static class MoveToFolderOperationsFactory
    {
        /// <summary>
        /// The server is looked up for the recipient when the mail is already stored in Exchange or
        /// there is no redelegate user, and for the redelegate user otherwise.
        /// </summary>
        internal static IMoveToFolderOperations Create(IExchangeUser user, MoveToFolderPolicyActionSettings settings, IExchangeUser redelegateUser, Boolean isMailExistingExchangeItem)
        {
            ExchangeServerInstance exchangeServerInstance = ObjectContainer.ResolveSingleton<ServerDirectory>(true).GetExchangeServer(((isMailExistingExchangeItem) || (redelegateUser == null)) ? user : redelegateUser);
            if (exchangeServerInstance != null)
            {
                // Exchange 2000 and 2003 get the ExOleDb implementation and 2007 through 2019 the
                // EWS one; any other version, or a missing server instance, falls through to the
                // ArgumentException below.
                switch (exchangeServerInstance.ExchangeVersion)
                {
                    case ExchangeServerVersionEnum.Exchange2000:
                    case ExchangeServerVersionEnum.Exchange2003:
                        return new ExOleDb.MoveToFolderOperationsExOleDb(user, exchangeServerInstance, settings, redelegateUser);
                    case ExchangeServerVersionEnum.Exchange2007:
                    case ExchangeServerVersionEnum.Exchange2010:
                    case ExchangeServerVersionEnum.Exchange2013:
                    case ExchangeServerVersionEnum.Exchange2016:
                    case ExchangeServerVersionEnum.Exchange2019:
                        return new EWS.MoveToFolderOperationsEWS(user, exchangeServerInstance, settings, redelegateUser);
                }
            }
            throw new System.ArgumentException(string.Format(
                "MoveToFolderOperationsFactory.Create() : Failed to acquire Exchange server instance for user {0} ; {1} ; {2}",
                user.Username, user.ExchangeHomeServerName, System.Enum.GetName(typeof(Common.UserDirectory.UserTypeEnum), user.UserType)
                ));
        }


        /// <summary>
        /// Static and readonly, so one map serves the whole process and every operations instance,
        /// keyed by user UniqueID.
        /// </summary>
        private static readonly JunkEmailMoveStampMap _junkEmailMoveStampMap = new JunkEmailMoveStampMap();
        internal static JunkEmailMoveStampMap JunkEmailMoveStampMap
        {
            get
            {
                return _junkEmailMoveStampMap;
            }
        }
    }
}
