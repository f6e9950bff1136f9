<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.AuditLogViewer, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= strPageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= strPageTitleInArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageDescription" runat="server"><%= strPageDescription %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<SharePoint:SPGridView ID="spGridViewLog" runat="server" OnPageIndexChanging="SPGridViewLog_PageIndexChanging" OnSorting="SPGridViewLog_Sorting" AllowPaging="true" />
<asp:Button ID="btnViewLog" runat="server" OnClick="BtnViewLog_Click" />
<asp:Button ID="btnExportToExcel" runat="server" OnClick="BtnExportToExcel_Click" />
<asp:DropDownList ID="drpEventType" runat="server" />
<SharePoint:PeopleEditor ID="pplEditor" runat="server" />
<SharePoint:DateTimeControl ID="dtStartDate" runat="server" />
<SharePoint:DateTimeControl ID="dtEndDate" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
</asp:Content>
