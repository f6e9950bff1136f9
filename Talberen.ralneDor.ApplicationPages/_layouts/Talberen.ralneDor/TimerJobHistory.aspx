<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.TimerJobHistory, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblMessage" runat="server" />
<asp:Label ID="lblProduct" runat="server" />
<asp:Label ID="lblErrorCode" runat="server" />
<asp:Label ID="lblCreatedBy" runat="server" />
<asp:Label ID="lblFileName" runat="server" />
<asp:Button ID="btnViewLog" runat="server" OnClick="BtnViewLog_Click" />
<SharePoint:SPGridView ID="grdJobItems" runat="server" OnPageIndexChanging="GrdJobItems_PageIndexChanging" OnSorting="GrdJobItems_Sorting" AllowPaging="true" AllowSorting="true" />
<asp:HyperLink ID="hlnkManageTimerJobs" runat="server" />
<asp:DropDownList ID="ddlProduct" runat="server" />
<asp:DropDownList ID="ddlErrorCode" runat="server" />
<SharePoint:PeopleEditor ID="pplEditor" runat="server" />
<asp:TextBox ID="txtFileName" runat="server" />
<asp:Panel ID="pnlSortingTimerJobHistory" runat="server" />
</asp:Content>
