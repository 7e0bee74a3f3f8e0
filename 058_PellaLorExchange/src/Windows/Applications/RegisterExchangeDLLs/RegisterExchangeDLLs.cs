/*
 * Console entry point that registers the Exchange DLLs through ExchangeServer2000Instance and
 * turns the boolean outcome into a process exit code.
 */
using PellaLor.Common.IO;
using PellaLor.Common.Windows;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Common;

namespace PellaLor.Exchange.Windows.Applications.RegisterExchangeDLLs
{
    public sealed class RegisterExchangeDLLs : ConsoleApplicationEntryPoint
    {
        private const string APPLICATION_NAME = "RegisterExchangeDLLs";

        #region Constructors and Destructors
        public RegisterExchangeDLLs() : base(APPLICATION_NAME)
        {
        }
        #endregion

        #region Protected Methods
        protected override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }

        /// <summary>
        /// Left empty, so this tool loads no language resources.
        /// </summary>
        protected override void InitializeLanguageResources()
        {
        }

        protected override int ExecuteConsoleApplication(string[] args)
        {
            ConsoleManager.WriteLine("Registering Exchange DLLs");

            // Exit code 0 means the registration reported success, and 1 means it reported
            // failure.
            if (ExchangeServer2000Instance.RegisterExchangeDLLs())
            {
                ConsoleManager.WriteSuccessLine("Success");
                return 0;
            }
            else
            {
                ConsoleManager.WriteErrorLine("Failed");
                return 1;
            }
        }
        #endregion
   }
}
