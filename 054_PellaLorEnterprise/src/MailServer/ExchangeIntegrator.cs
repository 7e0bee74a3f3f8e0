/*
 * Declares INTEGRATION_STATE, which is held by IntegrationState and returned by
 * WaitForIntegrationCompleted, and the contract for setting up and removing Exchange integration
 * and for listing and removing ghost registrations.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using System.Security.Cryptography;

using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Web.SEMConnect;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.MailServer
{
    [Flags]
    public enum INTEGRATION_STATE : ushort
    {
        None = 0,
        Integrating = 1,
        Integrated = 2,
        /// <summary>
        /// Value 3 carries the bits of both Integrating and Integrated, so a flag test for either
        /// of them is also true during removal.
        /// </summary>
        RemovingIntegration = 3,
        // The names the Exchange connector gives the states.
        NotIntegrated = None,
        InProgress = Integrating,
        IntegrationOK = Integrated,
        INTEGRATED = Integrated,
        RemovalInProgress = RemovingIntegration
    }

    /// <summary>
    /// Description of IExchangeIntegrator interface.
    /// </summary>
    public interface IExchangeIntegrator
    {
        bool RemoveGhostRegistrations(DataSet ds);
        INTEGRATION_STATE WaitForIntegrationCompleted();
        INTEGRATION_STATE IntegrationState { get; set; }
        DataSet SinkRegistrations { get; }
        bool IsSMTPIntegrationDisabled { get; set; }
        bool IsPublicFoldersDisabled { get; set; }
        bool UseExchangeDirectoryServer { get; set; }


        StringCollection CheckGhostRegistrations();

        bool RemoveGhostRegistrations();

        bool Integrate(bool integrateMailbox, bool integratePublicFolder, bool integrateSMTP);

        void RemoveIntegration();
    }
}
