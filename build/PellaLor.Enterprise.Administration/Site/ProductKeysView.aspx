<%@ Page Language="C#" AutoEventWireup="false" Inherits="PellaLor.Enterprise.Administration.ProductKeysView" %>
<%@ Register TagPrefix="sf" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<sf:ContentContainer id="SFContainer" runat="server" MasterPageFile="~/PellaLorMaster.ascx">
  <sf:Content id="MasterContent" runat="server">
    <asp:Label id="_lblStaticWorkSpaceHeader" runat="server" />
    <asp:DataGrid id="_dgProductKeys" runat="server" AutoGenerateColumns="false" ShowHeader="true">
      <Columns>
        <asp:BoundColumn DataField="ProductKey" />
        <asp:BoundColumn DataField="ProductType" />
        <asp:BoundColumn DataField="ValidFrom" DataFormatString="{0:yyyy-MM-dd HH:mm}" />
        <asp:BoundColumn DataField="ValidTo" DataFormatString="{0:yyyy-MM-dd HH:mm}" />
      </Columns>
    </asp:DataGrid>
  </sf:Content>
</sf:ContentContainer>
