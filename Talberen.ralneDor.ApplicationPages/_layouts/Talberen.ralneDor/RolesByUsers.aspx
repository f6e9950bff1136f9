<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.UsersByRoles, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageDescription" runat="server"><%= pageDescription %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Button ID="cmdDeleteAllEntries" runat="server" />
<SharePoint:SPGridView ID="spGridViewUsers" runat="server" OnSorting="SPGridViewUsers_Sorting" OnPageIndexChanging="SPGridViewUsers_PageIndexChanging" AllowPaging="true" AllowSorting="true" />
<asp:Button ID="btnViewLog" runat="server" OnClick="BtnViewLog_Click" />
<asp:Button ID="btnExportToExcel" runat="server" OnClick="BtnExportToExcel_Click" />
<SharePoint:PeopleEditor ID="pplEditor" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
<asp:DropDownList ID="ddlProducts" runat="server" OnSelectedIndexChanged="DdlProducts_SelectedIndexChanged" AutoPostBack="true" />
<asp:DropDownList ID="ddlRoles" runat="server" />
</asp:Content>
