<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.RunLaterOnServer, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<SharePoint:DateTimeControl ID="dtStartDate" runat="server" />
<asp:Label ID="lblFileNameValue" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
<asp:DropDownList ID="ddlSAPServer" runat="server" />
<asp:CheckBox ID="chkTaskComplete" runat="server" />
<asp:Button ID="btnCompleteTask" runat="server" OnClick="BtnCompleteTask_Click" />
<div id="divScheduleControls" runat="server"></div>
</asp:Content>
