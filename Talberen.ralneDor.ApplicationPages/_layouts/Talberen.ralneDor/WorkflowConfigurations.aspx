<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.WorkflowConfigurations, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:TextBox ID="txtWFadminSiteURL" runat="server" />
<asp:Label ID="lblWFadminSiteURL" runat="server" />
<asp:Button ID="btnPrefSave" runat="server" OnClick="OnbtnPrefSave_click" />
<asp:Button ID="btnPrefDelete" runat="server" OnClick="OnbtnPrefDelete_click" />
<asp:Button ID="btnUrlSave" runat="server" OnClick="OnbtnUrlSave_click" />
<asp:Button ID="btnUrlDelete" runat="server" OnClick="OnbtnUrlDelete_click" />
<asp:Label ID="lblMsg" runat="server" />
<asp:Label ID="lblErrorMsg" runat="server" />
<asp:Label ID="lblAutoPostSetting" runat="server" />
<asp:Label ID="lblEnableAutoPostSetting" runat="server" />
<asp:RequiredFieldValidator ID="requiredFieldValidator1" runat="server" ControlToValidate="txtWFadminSiteURL" />
<asp:CheckBox ID="chkAutoPost" runat="server" />
<asp:CheckBox ID="chkReviewerCreator" runat="server" />
<asp:CheckBox ID="chkSystemPost" runat="server" />
<asp:Panel ID="pnlPreferences" runat="server" />
<asp:Panel ID="pnlAutoPost" runat="server" />
<SharePoint:PeopleEditor ID="pplEditor" runat="server" />
<div id="divPplEditor" runat="server"></div>
<div id="divAutoPost" runat="server"></div>
<asp:Literal ID="literalWorkflowServiceConfig" runat="server" />
<asp:CheckBox ID="chkWorkflowPackageApproval" runat="server" />
</asp:Content>
