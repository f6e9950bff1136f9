<%@ WebService Language="C#" Class="Talberen.ralneDor.ApplicationPages.WSFiles, Talberen.ralneDor.ApplicationPages" %>
