<%@ WebService Language="C#" Class="Talberen.ralneDor.ApplicationPages.WSLicense, Talberen.ralneDor.ApplicationPages" %>
