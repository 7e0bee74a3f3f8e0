<%@ Page Language="C#" %>
<%-- Stand-in of Outlook Web App's start page: a page for the signed-in user, the one its toolbar integrates with. --%>
<html><head><title>Outlook Web App</title></head><body>Mail of <%= Context.User == null ? "nobody" : Context.User.Identity.Name %></body></html>
