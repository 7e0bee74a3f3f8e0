using System;
using System.Web;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
namespace PellaLor.SMTP.Administration.Controls
{
	/// <summary> 
	///		Login assist class. 
	/// </summary>
	public sealed class SMTPLoginAssistantUrlRewrite : LoginAssistantUrlRewrite
	{
		/// <summary> 
		///		Temporary Login assistant Cookie's Name 
		/// </summary>
        public const string TEMPORARY_LOGIN_ASSISTANT_COOKIE_NAME = "SFSMTPTMP";

		/// <summary>
		/// Login assist's code.
		/// </summary>
        protected override string AssistLoginOfUser(Guid uniqueUserID, string redirectUrl)
        {
            //Only uniqueUserID should be used for getting true user info!!! 
            IPluginUser user = CacheManager.GetUserList(true).GetUser(uniqueUserID);
            // When no user matches the ID, no cookie is set and the caller is still sent to the
            // redirect URL.
            if (user != null)
            {
                // The cookie expires two minutes after it is set, using local server time.
                SMTPSecurityManager.SetLoginAssistantCookie(user.Username, user.UsergroupID, TEMPORARY_LOGIN_ASSISTANT_COOKIE_NAME, DateTime.Now.AddMinutes(2));
            }

            // The redirect URL is returned unchanged whether or not a user was found.
            return redirectUrl; 
        }
    }
}
