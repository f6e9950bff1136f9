<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.TxROIChart, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblMessage" runat="server" />
<asp:LinkButton ID="lbtnBack" runat="server" />
<asp:DropDownList ID="ddlChartType" runat="server" />
<asp:DropDownList ID="ddlXAxis" runat="server" />
<asp:DropDownList ID="ddlYAxis" runat="server" />
<asp:DropDownList ID="ddlDays" runat="server" />
<asp:DropDownList ID="ddlSAPServer" runat="server" />
<asp:DropDownList ID="ddlTopNo" runat="server" />
</asp:Content>
