namespace PellaLor.Common.Windows.Applications.DeleteAllCoreLogin
{
    using System;
    using PellaLor.Common.Data;

    /// <summary>
    /// The tool that forgets every core login the licence management stored (`SFService.exe StartApplication
    /// DeleteAllCoreLogin &lt;edition's assembly&gt;`): the next logon of the engine and its users asks the licence server for
    /// new ones. The edition gives its data store.
    /// </summary>
    public abstract class DeleteAllCoreLoginApplication : ConsoleApplicationEntryPoint
    {
        private const string APPLICATION_NAME = "DeleteAllCoreLogin";

        protected DeleteAllCoreLoginApplication()
            : base(APPLICATION_NAME)
        {
        }

        /// <summary>
        /// Gives the edition's data store, which holds the core logins.
        /// </summary>
        protected abstract IDataProvider GetDataProvider();

        protected override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }

        protected override void InitializeLanguageResources()
        {
        }

        /// <returns>0 once the core logins are deleted.</returns>
        protected override int ExecuteConsoleApplication(string[] args)
        {
            GetDataProvider().DeleteAllCoreLoginID();
            Console.WriteLine("All core logins were deleted.");
            return 0;
        }
    }
}
