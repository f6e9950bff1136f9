global using Resources = Talberen.ralneDor.Localization.Resources;
global using ServiceConfiguration = Talberen.Server.ClientTools.WcfProxies.ServiceConfiguration;
