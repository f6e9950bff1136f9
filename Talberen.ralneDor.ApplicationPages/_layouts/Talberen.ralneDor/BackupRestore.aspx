<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.BackupRestore, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= pageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= pageTitleInArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageDescription" runat="server"><%= pageDescription %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:RadioButtonList ID="scheduleTypeList" runat="server" />
<asp:RadioButtonList ID="radOperation" runat="server" OnSelectedIndexChanged="RadOperation_SelectedIndexChanged" AutoPostBack="true" />
<asp:Button ID="saveJobButton" runat="server" OnClick="SaveJobButton_OnClick" />
<asp:Label ID="lblErrorMessage" runat="server" />
<asp:Label ID="lblPublishedMessage" runat="server" />
<SharePoint:InputFormSection ID="scheduleSection" runat="server" />
<SharePoint:InputFormSection ID="customPropertiesSection" runat="server" />
<SharePoint:InputFormSection ID="fileSection" runat="server" />
<asp:Panel ID="schedulePanel" runat="server" />
<asp:PlaceHolder ID="customPropertiesPlaceHolder" runat="server" />
<input type="hidden" id="hidScheduledDate" runat="server" />
<asp:CheckBoxList ID="chkBackuprestoreList" runat="server" OnSelectedIndexChanged="ChkBackuprestoreList_SelectedIndexChnaged" AutoPostBack="true" />
<asp:TextBox ID="txtDownload" runat="server" />
<asp:CheckBox ID="chkOverwrite" runat="server" />
<SharePoint:EncodedLiteral ID="encodedLiteral1" runat="server" />
</asp:Content>
