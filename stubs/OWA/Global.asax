<%@ Application Language="C#" %>
<%-- Stand-in of Outlook Web App's sign-in: the user of a request is the one its "sid" cookie names, as the identity
     that Outlook Web App gives its requests (a GenericPrincipal over a WindowsTokenIdentity, App_Code). --%>
<script runat="server">
void Application_AuthenticateRequest(object sender, EventArgs e)
{
    HttpCookie cookie = Request.Cookies["sid"];
    if (cookie != null && !string.IsNullOrEmpty(cookie.Value))
        Context.User = new System.Security.Principal.GenericPrincipal(new Microsoft.Exchange.Security.Authorization.WindowsTokenIdentity(cookie.Value), new string[0]);
}
</script>
