<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.AdminAuditReport, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= strPageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= strPageTitleInArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageDescription" runat="server"><%= strPageDescription %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<SharePoint:SPGridView ID="spGridViewAuditLog" runat="server" OnSorting="SpGridViewAuditLog_Sorting" OnPageIndexChanging="SpGridViewAuditLog_PageIndexChanging" AllowPaging="true" AllowSorting="true" />
<asp:Button ID="btnViewLog" runat="server" OnClick="BtnViewLog_Click" />
<asp:Button ID="btnExport" runat="server" OnClick="BtnExportToExcel_Click" />
<SharePoint:DateTimeControl ID="dtStartDate" runat="server" />
<SharePoint:DateTimeControl ID="dtEndDate" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
<asp:DropDownList ID="ddlShuttleUserName" runat="server" />
<asp:DropDownList ID="ddlConfigurationType" runat="server" />
<asp:Label ID="lblStartDate" runat="server" />
<asp:Label ID="lblEndDate" runat="server" />
<asp:Label ID="lblShuttleUserName" runat="server" />
<asp:Label ID="lblConfigurationType" runat="server" />
<asp:Panel ID="pnlExpressionBuilder" runat="server" />
</asp:Content>
