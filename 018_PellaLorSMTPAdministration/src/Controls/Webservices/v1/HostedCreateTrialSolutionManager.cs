/*
 * Exposes two web methods that pass a query string unchanged to SMTPAdministrationFactory.Current:
 * one validates trial-solution data, the other creates the trial solution. After creation, the
 * cached user, usergroup, license and routing data are cleared.
 */
using System.Web;
using System.Web.Services;

using PellaLor.Common;
using PellaLor.Common.Web.Controls.WebServices;

using PellaLor.SMTP.Administration.Controls.Webservices;
using PellaLor.SMTP.Administration.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.Webservices.v1
{
	[WebService(Namespace="PellaLor.SMTP.Administration")]
	[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
    public sealed class HostedCreateTrialSolutionManager : WebService, IWebService
    {
        private const string WEB_SERVICE_NAME = "HostedCreateSolutionManager";
        private const string WEB_SERVICE_DESCRIPTION = "A web service for creating hosted solutions";

		public HostedCreateTrialSolutionManager()
		{
		}

        public string Name
        {
            get { return WEB_SERVICE_NAME; }
        }

        public string Description
        {
            get { return WEB_SERVICE_DESCRIPTION; }
        }

        [WebMethod]
        [WebServiceMethod(25)]
		public object[] CreateTrialSolution(string querystring)
		{
            try
            {
			    return SMTPAdministrationFactory.Current.CreateHostedTrialSolution(querystring);
            }
            finally
            {
                // Runs whether creation returns or throws, so later reads rebuild users, groups,
                // license data and routing instead of serving lists cached before the call.
                CacheManager.ClearUserList();
                CacheManager.ClearUsergroups();
                CacheManager.ClearLicenseData();
                CacheManager.ClearRoutingList();
            }
        }

        [WebMethod]
        [WebServiceMethod(26)]
        public object[] ValidateTrialSolutionDataForCreation(string querystring)
        {
            // Validation leaves the caches alone.
            return SMTPAdministrationFactory.Current.ValidateTrialSolutionDataForCreation(querystring);
        }
	}
}
