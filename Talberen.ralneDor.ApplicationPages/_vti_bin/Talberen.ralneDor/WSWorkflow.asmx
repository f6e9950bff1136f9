<%@ WebService Language="C#" Class="Talberen.ralneDor.ApplicationPages.WSWorkflow, Talberen.ralneDor.ApplicationPages" %>
