<%@ Control Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.SPHourlyScheduleControl, Talberen.ralneDor.ApplicationPages" %>
<asp:TextBox ID="beginMinuteTextBox" runat="server" />
<asp:TextBox ID="beginSecondTextBox" runat="server" />
<asp:TextBox ID="endMinuteTextBox" runat="server" />
<asp:TextBox ID="endSecondTextBox" runat="server" />
