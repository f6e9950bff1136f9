<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.RalneDorSupportingDocs, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:GridView ID="dgvSupportingDocs" runat="server" OnRowDataBound="DgvSupportingDocs_RowDataBound" OnPageIndexChanging="DgvSupportingDocs_PageIndexChanging" AllowPaging="true" />
<asp:Image ID="imgIcon" runat="server" />
<asp:Label ID="lblNoSupportingDocs" runat="server" />
</asp:Content>
