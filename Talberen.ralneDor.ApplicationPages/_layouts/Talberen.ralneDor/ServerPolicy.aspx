<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ServerPolicy, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblSelectDay" runat="server" />
<asp:Label ID="lblTimeFrom" runat="server" />
<asp:Label ID="lblTimeTo" runat="server" />
<asp:Label ID="lblError" runat="server" />
<asp:Label ID="lblName" runat="server" />
<asp:Label ID="lblDescription" runat="server" />
<asp:Label ID="lblTransactionPerJob" runat="server" />
<asp:Label ID="lblServerType" runat="server" />
<asp:Label ID="lblAllowTransactions" runat="server" />
<asp:Label ID="lblDisallowTransactions" runat="server" />
<asp:Label ID="lblIncorrectUserIDMessagebox" runat="server" />
<asp:Label ID="lblServerAccess" runat="server" />
<asp:TextBox ID="txtTransactionPerJob" runat="server" />
<asp:TextBox ID="txtDescription" runat="server" />
<asp:TextBox ID="txtUserName" runat="server" />
<asp:TextBox ID="txtAllowTransactions" runat="server" />
<asp:TextBox ID="txtDisallowTransactions" runat="server" />
<asp:ImageButton ID="imgButtonCheckNames" runat="server" />
<asp:DropDownList ID="ddlServerType" runat="server" />
<asp:Panel ID="pnlServerAccess" runat="server" />
<asp:DropDownList ID="ddlTimeZones" runat="server" />
<asp:DropDownList ID="ddlTimeZonesMonthly" runat="server" />
<asp:CheckBox ID="chkAllDays" runat="server" />
<asp:DropDownList ID="ddlAllDaysFromHour" runat="server" />
<asp:DropDownList ID="ddlAllDaysFromMinute" runat="server" />
<asp:DropDownList ID="ddlAllDaysToHour" runat="server" />
<asp:DropDownList ID="ddlAllDaysToMinute" runat="server" />
<asp:CheckBox ID="chkMonday" runat="server" />
<asp:DropDownList ID="ddlMondayFromHour" runat="server" />
<asp:DropDownList ID="ddlMondayFromMinute" runat="server" />
<asp:DropDownList ID="ddlMondayToHour" runat="server" />
<asp:DropDownList ID="ddlMondayToMinute" runat="server" />
<asp:CheckBox ID="chkTuesday" runat="server" />
<asp:DropDownList ID="ddlTuesdayFromHour" runat="server" />
<asp:DropDownList ID="ddlTuesdayFromMinute" runat="server" />
<asp:DropDownList ID="ddlTuesdayToHour" runat="server" />
<asp:DropDownList ID="ddlTuesdayToMinute" runat="server" />
<asp:CheckBox ID="chkWednesday" runat="server" />
<asp:DropDownList ID="ddlWednesdayFromHour" runat="server" />
<asp:DropDownList ID="ddlWednesdayFromMinute" runat="server" />
<asp:DropDownList ID="ddlWednesdayToHour" runat="server" />
<asp:DropDownList ID="ddlWednesdayToMinute" runat="server" />
<asp:CheckBox ID="chkThursday" runat="server" />
<asp:DropDownList ID="ddlThursdayFromHour" runat="server" />
<asp:DropDownList ID="ddlThursdayFromMinute" runat="server" />
<asp:DropDownList ID="ddlThursdayToHour" runat="server" />
<asp:DropDownList ID="ddlThursdayToMinute" runat="server" />
<asp:CheckBox ID="chkFriday" runat="server" />
<asp:DropDownList ID="ddlFridayFromHour" runat="server" />
<asp:DropDownList ID="ddlFridayFromMinute" runat="server" />
<asp:DropDownList ID="ddlFridayToHour" runat="server" />
<asp:DropDownList ID="ddlFridayToMinute" runat="server" />
<asp:CheckBox ID="chkSaturday" runat="server" />
<asp:DropDownList ID="ddlSaturdayFromHour" runat="server" />
<asp:DropDownList ID="ddlSaturdayFromMinute" runat="server" />
<asp:DropDownList ID="ddlSaturdayToHour" runat="server" />
<asp:DropDownList ID="ddlSaturdayToMinute" runat="server" />
<asp:CheckBox ID="chkSunday" runat="server" />
<asp:DropDownList ID="ddlSundayFromHour" runat="server" />
<asp:DropDownList ID="ddlSundayFromMinute" runat="server" />
<asp:DropDownList ID="ddlSundayToHour" runat="server" />
<asp:DropDownList ID="ddlSundayToMinute" runat="server" />
<asp:RadioButton ID="rdoWeeklyAccess" runat="server" />
<asp:RadioButton ID="rdostandardAccess" runat="server" />
<asp:RadioButton ID="rdoMonthlyAccess" runat="server" />
<asp:ListBox ID="lstMonth" runat="server" OnSelectedIndexChanged="LstMonth_OnSelectedIndexChanged" AutoPostBack="true" />
<asp:CheckBoxList ID="chklDays" runat="server" />
<asp:Button ID="btnDelete" runat="server" OnClick="BtnDelete_Click" />
<asp:Button ID="btnCancel" runat="server" OnClick="BtnCancel_Click" />
<asp:Button ID="btnUpdate" runat="server" OnClick="BtnUpdate_Click" />
<asp:Button ID="btnAddasShuttleUser" runat="server" />
<asp:CompareValidator ID="cmpvTransactionPerJob" runat="server" ControlToValidate="txtTransactionPerJob" Operator="DataTypeCheck" />
<asp:ValidationSummary ID="vsServerPolicy" runat="server" />
<asp:RegularExpressionValidator ID="valRegExDescription" runat="server" ControlToValidate="txtDescription" />
<asp:RegularExpressionValidator ID="valRegExName" runat="server" ControlToValidate="txtName" />
<asp:RequiredFieldValidator ID="rfvName" runat="server" ControlToValidate="txtName" />
<asp:Button ID="btnSave" runat="server" OnClick="BtnSave_Click" />
<asp:Label ID="lblTransactionAccess" runat="server" />
<asp:TextBox ID="txtName" runat="server" />
<div id="divMonthlyAccess" runat="server"></div>
<div id="divWeeklyAccess" runat="server"></div>
<div id="divAddUserOrGroup" runat="server"></div>
<div id="divExistingUser" runat="server"></div>
<asp:ListBox ID="lstPolicyUsers" runat="server" />
<SharePoint:PeopleEditor ID="pplEditor" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
<asp:LinkButton ID="lbtnDeleteUser" runat="server" OnClick="OnlbtnDeleteUser_click" />
<asp:Label ID="lblUserRemoved" runat="server" />
</asp:Content>
