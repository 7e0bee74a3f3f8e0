using System;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Windows.TestCases;

namespace PellaLor.Exchange.Platform.Environment.TestCases
{
    /// <summary>
    /// The environment test's finding that the engine or the webserver service, both installed, is not running: the
    /// repair starts the one that is not.
    /// </summary>
    internal sealed class RepairServiceNotRunning : IUnitTestRepairDescription
    {
        private readonly int _languageID;
        private bool _repairSuccessfull;

        internal RepairServiceNotRunning(int languageID)
        {
            _languageID = languageID;
        }

        public UnitTestResultEnum Result
        {
            get { return UnitTestResultEnum.Warning; }
        }

        public string Title
        {
            get { return GetText(EnvironmentTestTextResources.TextIDServicesNotRunning); }
        }

        public string[] Lines
        {
            get { return new string[] { GetText(EnvironmentTestTextResources.TextIDServicesNotRunningDescription) }; }
        }

        public string RepairLinkText
        {
            get { return GetText(EnvironmentTestTextResources.TextIDStartServices); }
        }

        public bool RequiresDatabase
        {
            get { return false; }
        }

        public bool CanRepair
        {
            get { return true; }
        }

        public bool RepairSuccessfull
        {
            get { return _repairSuccessfull; }
        }

        public void RunRepair()
        {
            _repairSuccessfull = false;
            try
            {
                bool started = true;
                foreach (string serviceName in new string[] { WhitelabelConfiguration.SolutionServiceName, WhitelabelConfiguration.WebserverServiceName })
                {
                    if (!ServiceHelper.IsServiceRunning(serviceName))
                    {
                        started &= ServiceHelper.StartService(serviceName);
                    }
                }
                _repairSuccessfull = started;
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.ErrorCaseRecoverable, false);
                }
            }
        }

        private string GetText(int textID)
        {
            return EnvironmentTestTextResources.GetText(_languageID, textID);
        }
    }
}
