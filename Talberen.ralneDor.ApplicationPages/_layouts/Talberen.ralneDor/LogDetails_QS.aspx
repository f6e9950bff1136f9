<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.LogDetails_QS, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblShuttleUserName" runat="server" />
<asp:Label ID="lblSapSystemName" runat="server" />
<asp:Label ID="lblSapUserName" runat="server" />
<asp:Label ID="lblSapClient" runat="server" />
<asp:Label ID="lblSystemUsageLevel" runat="server" />
<asp:Label ID="lblQueryFileName" runat="server" />
<asp:Label ID="lblResultFile" runat="server" />
<asp:Label ID="lblReason" runat="server" />
<asp:Label ID="lblDownloadDate" runat="server" />
<asp:Label ID="lblDownloadTime" runat="server" />
<asp:Label ID="lblRecDownloaded" runat="server" />
<asp:Label ID="lblRunErrors" runat="server" />
<asp:Label ID="lblSQLShuttleIP" runat="server" />
<asp:Literal ID="ltrlErrorMessage" runat="server" />
<asp:Label ID="lblDateOfOccurance" runat="server" />
<asp:Label ID="lblTimeOfOccurance" runat="server" />
<asp:Label ID="lblTimeToExecute" runat="server" />
<asp:Label ID="lblRecordingModeValue" runat="server" />
<asp:Label ID="lblSQLShuttleIPValue" runat="server" />
<asp:Label ID="lblTablesUsed" runat="server" />
<asp:Label ID="lblSelectionFieldsValue" runat="server" />
<asp:Label ID="lblOutputFieldsValue" runat="server" />
<asp:Panel ID="pnlUnAttendedDetails" runat="server" />
</asp:Content>
