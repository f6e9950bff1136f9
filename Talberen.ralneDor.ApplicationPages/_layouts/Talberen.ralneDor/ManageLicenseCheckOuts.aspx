<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ManageLicenseCheckOuts, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:GridView ID="dgvManageLicenseCheckOuts" runat="server" OnPageIndexChanging="DgvManageLicenseCheckOuts_PageIndexChanging" OnRowCommand="DgvManageLicenseCheckOuts_RowCommand" OnRowEditing="DgvManageLicenseCheckOuts_RowEditing" AllowPaging="true" />
<asp:Label ID="lblId" runat="server" />
<asp:Label ID="lblUserName" runat="server" />
<asp:Label ID="lblProductName" runat="server" />
<asp:Label ID="lblSessions" runat="server" />
<asp:Label ID="lblMsg" runat="server" />
<asp:Button ID="btnExportToExcel" runat="server" OnClick="BtnExportToExcel_Click" />
<asp:LinkButton ID="lnkResetAll" runat="server" OnClick="ResetAll" />
</asp:Content>
