<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.Reports, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:GridView ID="dgvLog" runat="server" OnSorting="Dgvlog_OnSorting" OnPageIndexChanging="DgvLog_PageIndexChanging" OnRowDataBound="DgvLog_RowDataBound" AllowPaging="true" AllowSorting="true" />
<asp:GridView ID="dgvLogQS" runat="server" OnSorting="DgvlogQS_OnSorting" OnPageIndexChanging="DgvLogQS_PageIndexChanging" OnRowDataBound="DgvLogQS_RowDataBound" AllowPaging="true" AllowSorting="true" />
<asp:Label ID="lblStartDate" runat="server" />
<asp:Label ID="lblEndDate" runat="server" />
<asp:Label ID="lblShuttleUserName" runat="server" />
<asp:Label ID="lblSAPUser" runat="server" />
<asp:Label ID="lblSAPTCode" runat="server" />
<asp:Label ID="lblProduct" runat="server" />
<asp:Label ID="lblSAPSystem" runat="server" />
<asp:Label ID="lblSystemUsageLevel" runat="server" />
<asp:Label ID="lblMsg" runat="server" />
<asp:DropDownList ID="ddlSAPSystem" runat="server" />
<asp:DropDownList ID="ddlSAPTCode" runat="server" />
<asp:DropDownList ID="ddlShuttleUserName" runat="server" />
<asp:DropDownList ID="ddlSAPUser" runat="server" />
<asp:DropDownList ID="ddlProduct" runat="server" />
<asp:DropDownList ID="ddlSystemUsageLevel" runat="server" />
<SharePoint:DateTimeControl ID="dtStartDate" runat="server" />
<SharePoint:DateTimeControl ID="dtEndDate" runat="server" />
<asp:Panel ID="pnlExpressionBuilder" runat="server" />
<asp:Button ID="btnViewLog" runat="server" OnClick="BtnViewLog_Click" />
<asp:Button ID="btnExportToExcel" runat="server" OnClick="BtnExportToExcel_Click" />
<asp:Button ID="btnUploadLog" runat="server" OnClick="UploadLogButton_Click" />
<asp:Label ID="lbltxShuttle" runat="server" />
<asp:Label ID="lblQueryShuttle" runat="server" />
<asp:Label ID="lblPId" runat="server" />
<asp:Label ID="lblSpacer" runat="server" />
<asp:FileUpload ID="xmlFileUpload" runat="server" />
<asp:Panel ID="uploadLogPanel" runat="server" />
<asp:CheckBox ID="chkuploadLog" runat="server" OnCheckedChanged="ChkuploadLog_ShowHideDiv" AutoPostBack="true" />
<div id="divuploadLog" runat="server"></div>
</asp:Content>
