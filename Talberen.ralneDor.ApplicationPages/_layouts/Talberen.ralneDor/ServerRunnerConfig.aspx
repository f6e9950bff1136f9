<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ServerRunnerConfig, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:TextBox ID="txtServerRunnerURL" runat="server" />
<asp:Label ID="lblServerRunnerURL" runat="server" />
<asp:Button ID="btnTestConn" runat="server" OnClick="OnbtnTestConn_click" />
<asp:Button ID="btnSave" runat="server" OnClick="OnbtnSave_click" />
<asp:Button ID="btnDelete" runat="server" OnClick="OnbtnDelete_click" />
<asp:Label ID="lblMsg" runat="server" />
<asp:Label ID="lblErrorMsg" runat="server" />
<asp:Label ID="lblAutoPostSetting" runat="server" />
<asp:Label ID="lblEnableAutoPostSetting" runat="server" />
<asp:RequiredFieldValidator ID="requiredFieldValidator1" runat="server" ControlToValidate="txtServerRunnerURL" />
<asp:CheckBox ID="chkAutoPost" runat="server" />
<asp:CheckBox ID="chkReviewerCreator" runat="server" />
<asp:CheckBox ID="chkSystemPost" runat="server" />
<asp:Panel ID="pnlPreferences" runat="server" />
<asp:Panel ID="pnlAutoPost" runat="server" />
<SharePoint:PeopleEditor ID="pplEditor" runat="server" />
<div id="divPplEditor" runat="server"></div>
<div id="divAutoPost" runat="server"></div>
<asp:LinkButton ID="lbtnGetPendingJobs" runat="server" OnClick="OnlbtnGetPendingJobs_click" />
</asp:Content>
