<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ManageApplicationSettings, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= pageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= pageTitleInArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageDescription" runat="server"><%= pageDescription %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:TextBox ID="txtRecurrence" runat="server" />
<asp:TextBox ID="txtRecurrenceTime" runat="server" />
<div id="divTimerJobConfig" runat="server"></div>
<asp:Label ID="lblErrorMessage" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
<asp:HyperLink ID="hlnkTimerJobHistory" runat="server" />
<SharePoint:SPGridView ID="grdApplicationSettings" runat="server" OnRowDataBound="GrdApplicationSettings_RowDataBound" OnRowEditing="DgvAuthorizationFields_RowEditing" OnRowCancelingEdit="DgvAuthorizationFields_RowCancelingEdit" OnRowUpdating="DgvAuthorizationFields_RowUpdating" OnRowCommand="DgvAuthorizationFields_RowCommand" />
</asp:Content>
