<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.FormsReports, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:GridView ID="dgvLog" runat="server" OnPageIndexChanging="DgvLog_PageIndexChanging" AllowPaging="true" />
<asp:Label ID="lblMsg" runat="server" />
<asp:DropDownList ID="ddlProduct" runat="server" />
<asp:Panel ID="pnlExpressionBuilder" runat="server" />
<asp:Button ID="btnViewLog" runat="server" OnClick="BtnViewLog_Click" />
<asp:Button ID="btnExportToExcel" runat="server" OnClick="BtnExportToExcel_Click" />
</asp:Content>
