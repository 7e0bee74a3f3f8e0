using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Administration.Client;
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Administration.Client
{
    /// <summary>
    /// The client side of the Exchange edition's administration (the site's IPC object, which the site's administration
    /// factory asks the IPC client factory for): the enterprise client, with the Exchange edition's members.
    /// </summary>
    public sealed class ExchangeClientAdministrationInterface : EnterpriseClientAdministrationInterface, IExchangeAdminInteraction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeClientAdministrationInterface"/> class.
        /// </summary>
        public ExchangeClientAdministrationInterface()
            : base()
        {
        }

        /// <summary>
        /// The remote object as the Exchange edition's administration.
        /// </summary>
        private IExchangeAdminInteraction StrongIPCClientInteractionRemoteObject
        {
            get { return this.IPCClientInteractionRemoteObject as IExchangeAdminInteraction; }
        }

        #region IExchangeAdminInteraction Members

        /// <summary>
        /// Checks whether an update of the installed Exchange version is available.
        /// </summary>
        public bool CheckExchangeVersionUpdateAvailable(out ExchangeServerVersionInfo currentVersion, out ExchangeServerVersionInfo[] updateVersionList)
        {
            // the out parameters cannot pass through RemoteInvoke
            return StrongIPCClientInteractionRemoteObject.CheckExchangeVersionUpdateAvailable(out currentVersion, out updateVersionList);
        }

        /// <summary>
        /// Gets the list of the Exchange versions.
        /// </summary>
        public ExchangeServerVersionInfoList GetExchangeVersionList()
        {
            return RemoteInvoke<ExchangeServerVersionInfoList>(StrongIPCClientInteractionRemoteObject.GetExchangeVersionList);
        }

        /// <summary>
        /// Tells whether the quarantine is supported for the user and the mail direction.
        /// </summary>
        public bool QuarantineSupported(Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            return RemoteInvoke<Guid, MailDirectionEnum, bool>(StrongIPCClientInteractionRemoteObject.QuarantineSupported, uniqueUserID, mailDirection);
        }

        #endregion
    }
}
