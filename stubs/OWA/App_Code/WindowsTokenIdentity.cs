// Stand-in of Outlook Web App's identity of a signed-in user (Microsoft.Exchange.Security.Authorization, Exchange's own
// assembly): the user's name and its access token with the user's SID, which is all that the OWA toolbar reads of it.
namespace Microsoft.Exchange.Security.Authorization
{
    public sealed class WindowsTokenIdentity : System.Security.Principal.IIdentity
    {
        private readonly ClientSecurityContext _accessToken;

        public WindowsTokenIdentity(string userSid)
        {
            _accessToken = new ClientSecurityContext(userSid);
        }

        public ClientSecurityContext AccessToken
        {
            get { return _accessToken; }
        }

        public string AuthenticationType
        {
            get { return "Stand-in"; }
        }

        public bool IsAuthenticated
        {
            get { return true; }
        }

        public string Name
        {
            get { return _accessToken.UserSid; }
        }
    }

    public sealed class ClientSecurityContext
    {
        public ClientSecurityContext(string userSid)
        {
            UserSid = userSid;
        }

        public string UserSid { get; private set; }
    }
}
