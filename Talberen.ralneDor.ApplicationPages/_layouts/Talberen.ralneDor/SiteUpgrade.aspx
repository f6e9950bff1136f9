<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.SiteUpgrade, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Button ID="btnUpgrade" runat="server" OnClick="BtnUpgrade_click" />
<asp:Label ID="lblMsg" runat="server" />
</asp:Content>
