namespace PellaLor.Common.Windows.Applications.SetUninstallFlag
{
    using System;
    using System.IO;
    using System.Net;

    /// <summary>
    /// The tool the uninstaller runs (`SFService.exe StartApplication SetUninstallFlag &lt;edition's assembly&gt;`): it tells
    /// the licence server that the product is being uninstalled, at the address the edition's licence management gives.
    /// </summary>
    public abstract class SetUninstallFlagApplication : ConsoleApplicationEntryPoint
    {
        private const string APPLICATION_NAME = "SetUninstallFlag";

        protected SetUninstallFlagApplication()
            : base(APPLICATION_NAME)
        {
        }

        /// <summary>
        /// Gives the address that tells the licence server of the uninstall.
        /// </summary>
        protected abstract void GenerateUninstallFlagInformation(out string url);

        protected override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }

        protected override void InitializeLanguageResources()
        {
        }

        /// <returns>0 when the licence server answered, 1 when it could not be reached.</returns>
        protected override int ExecuteConsoleApplication(string[] args)
        {
            string url;
            GenerateUninstallFlagInformation(out url);
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    Console.WriteLine("The licence server could not be reached: " + ex.Message);
                    return 1;
                }
                ex.Response.Close();
            }
            Console.WriteLine("The licence server was told of the uninstall.");
            return 0;
        }
    }
}
