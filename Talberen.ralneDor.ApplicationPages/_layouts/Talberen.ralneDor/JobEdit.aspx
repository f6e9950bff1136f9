<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.JobEdit, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= pageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= pageTitleInArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageDescription" runat="server"><%= pageDescription %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:TextBox ID="jobClassNameTextBox" runat="server" />
<asp:TextBox ID="jobNameTextBox" runat="server" />
<asp:TextBox ID="txtDayofMonth" runat="server" />
<asp:RadioButtonList ID="scheduleTypeList" runat="server" />
<asp:DropDownList ID="jobLockTypeDdl" runat="server" />
<asp:DropDownList ID="ddlPerformTask" runat="server" OnSelectedIndexChanged="DdlPerformTask_SelectedIndexChanged" AutoPostBack="true" />
<asp:DropDownList ID="ddlWeeklyWeekDays" runat="server" />
<asp:DropDownList ID="ddlWeekOfMonth" runat="server" />
<asp:DropDownList ID="ddlMonthlyDaysOfWeek" runat="server" />
<asp:Button ID="deleteJobButton" runat="server" OnClick="DeleteJobButton_OnClick" />
<asp:Button ID="saveJobButton" runat="server" OnClick="SaveJobButton_OnClick" />
<asp:Button ID="suspendButton" runat="server" OnClick="SuspendResumeButton_OnClick" />
<asp:Label ID="lblMessage" runat="server" />
<asp:Label ID="lblFileNameValue" runat="server" />
<asp:CheckBox ID="disabledCheckBox" runat="server" />
<SharePoint:InputFormSection ID="scheduleSection" runat="server" />
<SharePoint:InputFormSection ID="customPropertiesSection" runat="server" />
<asp:Panel ID="schedulePanel" runat="server" />
<asp:Panel ID="pnlScheduleOnce" runat="server" />
<asp:Panel ID="pnlWeekly" runat="server" />
<asp:Panel ID="pnlMonthly" runat="server" />
<asp:RadioButton ID="rdoDayOfMonth" runat="server" />
<asp:RadioButton ID="rdoFirstLast" runat="server" />
<asp:PlaceHolder ID="customPropertiesPlaceHolder" runat="server" />
<input type="hidden" id="hidScheduledDate" runat="server" />
<div id="transactionDiv" runat="server"></div>
<div id="queryDiv" runat="server"></div>
<div id="centralDiv" runat="server"></div>
<asp:Label ID="lblSchedule" runat="server" />
<asp:HyperLink ID="hlnkManageTimerJobs" runat="server" />
<SharePoint:DateTimeControl ID="dtTxRunDateTime" runat="server" />
<SharePoint:DateTimeControl ID="dtQsRunDateOnly" runat="server" />
<SharePoint:DateTimeControl ID="dtQsRunTimeOnly" runat="server" />
</asp:Content>
