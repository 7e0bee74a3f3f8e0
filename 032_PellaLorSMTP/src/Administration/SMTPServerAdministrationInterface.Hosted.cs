using System;
using System.IO;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.SMTP.Hosted;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Administration
{
    /// <summary>
    /// The other half of the administration interface: the hosted trial solution's calls (the site's trial web
    /// service), the spam test mail and the policy plug-in invocation of a direction.
    /// </summary>
    public sealed partial class SMTPServerAdministrationInterface
    {
        /// <summary>
        /// Creates a trial solution from the query string; answers whether it was created and the XML response.
        /// </summary>
        public object[] CreateHostedTrialSolution(string querystring)
        {
            string response;
            bool result = new HostedTrialSolutionManager().CreateHostedTrialSolution(querystring, this, out response);
            return new object[] { result, response };
        }

        /// <summary>
        /// Checks the data of a trial solution; answers whether the check found errors and the XML response.
        /// </summary>
        public object[] ValidateTrialSolutionDataForCreation(string querystring)
        {
            string response;
            bool result = new HostedTrialSolutionManager().ValidateTrialSolutionDataForCreation(querystring, this, out response);
            return new object[] { result, response };
        }

        /// <summary>
        /// Sends the spam test mail (the template of the installation's resources) to the user's primary address.
        /// </summary>
        public override void SendTestSpamMail(Guid uniqueUserID)
        {
            try
            {
                IPluginUser user = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.GetUserFromUniqueID(uniqueUserID);
                string mimeMailData;
                if (user != null && FileHelper.FileLoad(Path.Combine(Configuration.ApplicationRootPath, "Resources\\Common\\Emails\\TestMailSPAMPlain.eml"), out mimeMailData, false, Encoding.UTF8))
                {
                    using (IPluginMail mail = ObjectContainer.ResolveSingleton<MailFactory>(true).CreateMail(mimeMailData))
                    {
                        Engine.Current.PluginHost.SendMail<ISettings>(PluginHostCallbackProcessingTypeEnum.TestUserReport, "<>", user.PrimarySMTPAddress, mail, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public override object PolicyPluginMethodInvocation(Guid policyGUID, Guid moduleGUID, MailDirectionEnum mailDirection, string methodName, object[] parameters)
        {
            try
            {
                return PolicyManager.Current.PolicyPluginMethodInvocation(policyGUID, moduleGUID, mailDirection, methodName, parameters);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }
    }
}
