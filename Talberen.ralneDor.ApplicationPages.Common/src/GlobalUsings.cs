global using Resources = Talberen.ralneDor.Localization.Resources;
