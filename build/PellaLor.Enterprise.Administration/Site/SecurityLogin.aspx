<%@ Page Language="C#" AutoEventWireup="false" Inherits="PellaLor.Enterprise.Administration.SecurityLogin" %>
<html>
<head><title>PellaLor - Login</title></head>
<body>
  <form id="SecurityLoginForm" method="post" runat="server">
    <asp:Label id="_lblError" runat="server" />
    <table>
      <tr><td>User name</td><td><asp:TextBox id="_txtUsername" runat="server" /></td></tr>
      <tr><td>Password</td><td><asp:TextBox id="_txtPassword" runat="server" TextMode="Password" /></td></tr>
      <tr><td>Domain</td><td><asp:TextBox id="_txtDomain" runat="server" /></td></tr>
    </table>
    <asp:Button id="_btnLogin" runat="server" Text="Login" />
  </form>
</body>
</html>
