<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.DevProfLevelSettings, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:CheckBox ID="chkBasicAllowJoins" runat="server" />
<asp:CheckBox ID="chkBasicAllowClusterPoolJoins" runat="server" />
<asp:CheckBox ID="chkBasicEnableQueryCreationOnInfosets" runat="server" />
<asp:CheckBox ID="chkBasicEnableLeftOuterJoin" runat="server" />
<asp:TextBox ID="txtBasicMaxTableInQB" runat="server" />
<asp:CheckBox ID="chkStandardAllowJoins" runat="server" />
<asp:CheckBox ID="chkStandardAllowClusterPoolJoins" runat="server" />
<asp:CheckBox ID="chkStandardEnableQueryCreationOnInfosets" runat="server" />
<asp:CheckBox ID="chkStandardEnableLeftOuterJoin" runat="server" />
<asp:TextBox ID="txtStandardMaxTableInQB" runat="server" />
<asp:CheckBox ID="chkAdvanceAllowJoins" runat="server" />
<asp:CheckBox ID="chkAdvanceAllowClusterPoolJoins" runat="server" />
<asp:CheckBox ID="chkAdvanceEnableQueryCreationOnInfosets" runat="server" />
<asp:CheckBox ID="chkAdvanceEnableLeftOuterJoin" runat="server" />
<asp:CheckBox ID="chkAdvanceEnableManualJoinMismatch" runat="server" />
<asp:TextBox ID="txtAdvanceMaxTableInQB" runat="server" />
<asp:Button ID="btnUpdate" runat="server" OnClick="BtnUpdate_Click" />
<asp:Button ID="btnCancel" runat="server" OnClick="BtnCancel_Click" />
<asp:Label ID="lblStatus" runat="server" />
</asp:Content>
