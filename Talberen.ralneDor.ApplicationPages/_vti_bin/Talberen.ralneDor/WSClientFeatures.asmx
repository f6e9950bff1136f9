<%@ WebService Language="C#" Class="Talberen.ralneDor.ApplicationPages.WSClientFeatures, Talberen.ralneDor.ApplicationPages" %>
