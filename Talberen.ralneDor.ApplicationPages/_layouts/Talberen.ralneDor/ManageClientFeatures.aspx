<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ManageClientFeatures, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:GridView ID="dgvSApDefaults" runat="server" />
<asp:GridView ID="dgvAdvanceRunOption" runat="server" />
<asp:GridView ID="dgvAutoUpdate" runat="server" />
<asp:GridView ID="dgvProductionServer" runat="server" />
<asp:Label ID="lblClientFeatureId" runat="server" />
<asp:Label ID="lblFeature" runat="server" />
<asp:CheckBox ID="chkControlledByServer" runat="server" />
<asp:Button ID="btnSave" runat="server" OnClick="BtnSave_Click" />
<asp:Label ID="lblControlledByServer" runat="server" />
<asp:Label ID="lblDataType" runat="server" />
<asp:Label ID="lblStatus" runat="server" />
<asp:LinkButton ID="lbBack" runat="server" />
<asp:DropDownList ID="ddlControlByServer" runat="server" />
<asp:TextBox ID="txtFeatureDefaultValue" runat="server" />
<asp:DropDownList ID="ddlFeatureDefaultValue" runat="server" />
</asp:Content>
