<%@ WebService Language="C#" Class="Talberen.ralneDor.ApplicationPages.WSSchedulerService, Talberen.ralneDor.ApplicationPages" %>
