<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.LogDetails, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblShuttleUserName" runat="server" />
<asp:Label ID="lblSapSystemName" runat="server" />
<asp:Label ID="lblSapUserName" runat="server" />
<asp:Label ID="lblSapClient" runat="server" />
<asp:Label ID="lblTCode" runat="server" />
<asp:Label ID="lblShuttleFileTitle" runat="server" />
<asp:Label ID="lblDataFile" runat="server" />
<asp:Label ID="lblReason" runat="server" />
<asp:Label ID="lblUploadDate" runat="server" />
<asp:Label ID="lblUploadTime" runat="server" />
<asp:Label ID="lblRecUploaded" runat="server" />
<asp:Label ID="lblRunErrors" runat="server" />
<asp:Label ID="lblmanualUpload" runat="server" />
<asp:Label ID="lblShuttleUpload" runat="server" />
<asp:Label ID="lblTimeSaved" runat="server" />
<asp:Label ID="lblTotalTime" runat="server" />
<asp:Label ID="lblRecordingModeValue" runat="server" />
<asp:Label ID="lblRunFail" runat="server" />
<asp:Label ID="lblRunTime" runat="server" />
</asp:Content>
