<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ULSLogViewer, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:DropDownList ID="listFiles" runat="server" OnSelectedIndexChanged="FillGrid" AutoPostBack="true" />
<asp:DropDownList ID="listTrace" runat="server" OnSelectedIndexChanged="FillGrid" AutoPostBack="true" />
<asp:DropDownList ID="listCategories" runat="server" OnSelectedIndexChanged="FillGrid" AutoPostBack="true" />
<asp:DropDownList ID="listEvent" runat="server" OnSelectedIndexChanged="FillGrid" AutoPostBack="true" />
<asp:Label ID="message" runat="server" />
<asp:DataGrid ID="gridLog" runat="server" />
</asp:Content>
