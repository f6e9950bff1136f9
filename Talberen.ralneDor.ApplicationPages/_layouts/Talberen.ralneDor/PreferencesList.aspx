<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.PreferencesList, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<SharePoint:SPGridView ID="dgvTxPreferences" runat="server" />
<SharePoint:SPGridView ID="grdSitePreferences" runat="server" OnRowDataBound="GrdSitePreferences_RowDataBound" />
<SharePoint:SPGridView ID="dgvQsPreferences" runat="server" />
<input type="hidden" id="hidSelectedReviewProcessID" runat="server" />
<div id="divTxPreferences" runat="server"></div>
<div id="divQsPreferences" runat="server"></div>
<div id="SystemAccountInfo" runat="server"></div>
<asp:DropDownList ID="ddlRunCompletedDocLibs" runat="server" />
<asp:DropDownList ID="ddlQsDataLib" runat="server" />
<asp:RadioButtonList ID="AccountTypeList" runat="server" OnSelectedIndexChanged="AccountTypeList_SelectedIndexChanged" AutoPostBack="true" />
<asp:TextBox ID="txtUserName" runat="server" />
<asp:TextBox ID="txtPassword" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
</asp:Content>
