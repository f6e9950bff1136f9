<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.AuditConfig, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= strPageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= strPageTitleInArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageDescription" runat="server"><%= strPageDescription %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:RadioButton ID="radAuditingOff" runat="server" OnCheckedChanged="OnCheckedChanged" AutoPostBack="true" />
<asp:RadioButton ID="radAuditingOnFull" runat="server" OnCheckedChanged="OnCheckedChanged" AutoPostBack="true" />
<asp:RadioButton ID="radAuditingOnSelective" runat="server" OnCheckedChanged="OnCheckedChanged" AutoPostBack="true" />
<asp:Panel ID="pnlSelectiveAuditControls" runat="server" />
<asp:CheckBox ID="chkAuditView" runat="server" />
<asp:CheckBox ID="chkAuditUpdate" runat="server" />
<asp:CheckBox ID="chkAuditCopy" runat="server" />
<asp:CheckBox ID="chkAuditMove" runat="server" />
<asp:CheckBox ID="chkAuditDelete" runat="server" />
<asp:CheckBox ID="chkAuditUndelete" runat="server" />
<asp:CheckBox ID="chkAuditCheckIn" runat="server" />
<asp:CheckBox ID="chkAuditCheckOut" runat="server" />
<asp:CheckBox ID="chkAuditSearch" runat="server" />
<asp:CheckBox ID="chkAuditWorkflow" runat="server" />
<asp:CheckBox ID="chkAuditSecurityChange" runat="server" />
<asp:CheckBox ID="chkAuditProfileChange" runat="server" />
<asp:CheckBox ID="chkAuditSchemaChange" runat="server" />
<asp:Button ID="btnSubmit" runat="server" OnClick="CmdSubmit_OnClick" />
<asp:Button ID="btnDeleteAllEntries" runat="server" OnClick="CmdDeleteAllEntries_Click" />
<asp:Label ID="lblMessage" runat="server" />
<asp:Label ID="lblCommandMessage" runat="server" />
</asp:Content>
