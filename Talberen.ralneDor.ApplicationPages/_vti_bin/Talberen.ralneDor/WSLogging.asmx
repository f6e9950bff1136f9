<%@ WebService Language="C#" Class="Talberen.ralneDor.ApplicationPages.WSLogging, Talberen.ralneDor.ApplicationPages" %>
