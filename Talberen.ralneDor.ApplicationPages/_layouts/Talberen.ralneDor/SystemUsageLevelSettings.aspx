<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.SystemUsageLevelSettings, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:TextBox ID="txtLowMaxResultRows" runat="server" />
<asp:TextBox ID="txtLowTimeout" runat="server" />
<asp:TextBox ID="txtMediumMaxResultRows" runat="server" />
<asp:TextBox ID="txtMediumTimeout" runat="server" />
<asp:TextBox ID="txtHighMaxResultRows" runat="server" />
<asp:TextBox ID="txtHighTimeout" runat="server" />
<asp:Button ID="btnUpdate" runat="server" OnClick="BtnUpdate_Click" />
<asp:Button ID="btnCancel" runat="server" OnClick="BtnCancel_Click" />
<asp:CheckBox ID="chkLowNoLimit" runat="server" />
<asp:CheckBox ID="chkMediumNoLimit" runat="server" />
<asp:CheckBox ID="chkHighNoLimit" runat="server" />
<asp:Label ID="lblStatus" runat="server" />
</asp:Content>
