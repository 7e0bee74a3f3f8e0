using PellaLor.Common.Windows.TestCases;

namespace PellaLor.Exchange.Platform.Environment.TestCases
{
    /// <summary>
    /// The environment test's finding that the engine or the webserver service is not installed: only an installation
    /// mends it, so nothing is offered to repair.
    /// </summary>
    internal sealed class RepairServicesNotInstalled : IUnitTestRepairDescription
    {
        private readonly int _languageID;

        internal RepairServicesNotInstalled(int languageID)
        {
            _languageID = languageID;
        }

        public UnitTestResultEnum Result
        {
            get { return UnitTestResultEnum.Failure; }
        }

        public string Title
        {
            get { return GetText(EnvironmentTestTextResources.TextIDServicesNotInstalled); }
        }

        public string[] Lines
        {
            get
            {
                return new string[] {
                    GetText(EnvironmentTestTextResources.TextIDServicesNotInstalledDescription),
                    GetText(EnvironmentTestTextResources.TextIDReinstall) };
            }
        }

        public string RepairLinkText
        {
            get { return string.Empty; }
        }

        public bool RequiresDatabase
        {
            get { return false; }
        }

        public bool CanRepair
        {
            get { return false; }
        }

        public bool RepairSuccessfull
        {
            get { return false; }
        }

        public void RunRepair()
        {
        }

        private string GetText(int textID)
        {
            return EnvironmentTestTextResources.GetText(_languageID, textID);
        }
    }
}
