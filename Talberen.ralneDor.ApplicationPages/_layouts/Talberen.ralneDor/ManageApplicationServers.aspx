<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ManageApplicationServers, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:TextBox ID="txtSystemID" runat="server" />
<asp:TextBox ID="txtClient" runat="server" />
<asp:DropDownList ID="ddlServerType" runat="server" />
<asp:TextBox ID="txtDescription" runat="server" />
<asp:Button ID="btnSave" runat="server" OnClick="OnbtnSave_click" />
<asp:Button ID="btnDelete" runat="server" OnClick="OnbtnDelete_click" />
<asp:Button ID="btnCancel" runat="server" OnClick="OnbtnCancel_click" />
<asp:Label ID="lblStatus" runat="server" />
<asp:Label ID="lblSystemID" runat="server" />
<input type="hidden" id="hidServerConfigID" runat="server" />
<input type="hidden" id="hidSeverConfigDetailId" runat="server" />
<asp:CheckBox ID="chkSSO1" runat="server" />
<asp:CheckBox ID="chkLogonGroup" runat="server" />
<asp:CheckBox ID="chkAutoLogonDetails" runat="server" OnCheckedChanged="Check_Clicked" AutoPostBack="true" />
<asp:CheckBox ID="chkUseSAPPortal" runat="server" />
<asp:TextBox ID="txtAppServerHost" runat="server" />
<asp:TextBox ID="txtSystemNo" runat="server" />
<asp:TextBox ID="txtLogonGroup" runat="server" />
<asp:TextBox ID="txtMsgServerHost" runat="server" />
<asp:TextBox ID="txtPartner" runat="server" />
<asp:TextBox ID="txtSNCNameUser" runat="server" />
<asp:TextBox ID="txtEPPortalUrl" runat="server" />
<asp:Panel ID="pnlAutoLogonDetails" runat="server" />
<asp:DropDownList ID="ddlSncQop" runat="server" />
<asp:DropDownList ID="ddlEpLogonUsing" runat="server" />
</asp:Content>
