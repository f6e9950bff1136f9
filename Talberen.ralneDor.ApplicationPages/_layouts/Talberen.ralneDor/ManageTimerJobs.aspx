<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ManageTimerJobs, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= pageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= pageTitleInArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageDescription" runat="server"><%= pageDescription %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:TextBox ID="txtRecurrence" runat="server" />
<asp:TextBox ID="txtRecurrenceTime" runat="server" />
<asp:Label ID="lblErrorMessage" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
<SharePoint:SPGridView ID="grdJobItems" runat="server" OnRowDataBound="GrdJobItems_RowDataBound" OnPageIndexChanging="SPgrdJobItems_PageIndexChanging" OnSorting="SPgrdJobItems_Sorting" AllowPaging="true" AllowSorting="true" />
<asp:HyperLink ID="hlnkTimerJobHistory" runat="server" />
<input type="hidden" id="hidJobIds" runat="server" />
<asp:Button ID="btnDelete" runat="server" OnClick="OnbtnDeleteJob_click" />
<asp:Button ID="btnViewLog" runat="server" OnClick="BtnViewLog_Click" />
<asp:Label ID="lblErrorCode" runat="server" />
<asp:DropDownList ID="ddlStatusID" runat="server" />
<asp:Panel ID="pnlSortingTimerJobHistory" runat="server" />
<asp:DropDownList ID="ddlProduct" runat="server" />
<asp:Label ID="lblProduct" runat="server" />
</asp:Content>
