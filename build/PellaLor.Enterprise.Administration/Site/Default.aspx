<%@ Page Language="C#" AutoEventWireup="false" Inherits="PellaLor.Enterprise.Administration._Default" %>
<%@ Register TagPrefix="sf" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<sf:ContentContainer id="SFContainer" runat="server" MasterPageFile="~/PellaLorMaster.ascx">
  <sf:Content id="MasterContent" runat="server"></sf:Content>
</sf:ContentContainer>
