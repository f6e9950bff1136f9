// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>Finds a user or group of the web (or of the given users) by login or name; null when unknown.</summary>
        public static SPPrincipalInfo ResolvePrincipal(SPWeb web, string input, SPPrincipalType scopes, SPPrincipalSource sources, SPUserCollection usersContainer, bool inputIsEmailOnly)
        {
            Func<string, bool> same = n => string.Equals(n, input, StringComparison.OrdinalIgnoreCase);
            if ((scopes & SPPrincipalType.User) != 0)
            {
                SPUser user = (usersContainer ?? web.SiteUsers).FirstOrDefault(u => same(u.LoginName) || same(u.Name) || (inputIsEmailOnly && same(u.Email)));
                if (user != null)
                    return new SPPrincipalInfo { PrincipalId = user.ID, LoginName = user.LoginName, DisplayName = user.Name, Email = user.Email, PrincipalType = user.IsDomainGroup ? SPPrincipalType.SecurityGroup : SPPrincipalType.User };
            }
            if ((scopes & SPPrincipalType.SharePointGroup) != 0)
            {
                SPGroup group = web.SiteGroups.FirstOrDefault(g => same(g.Name));
                if (group != null)
                    return new SPPrincipalInfo { PrincipalId = group.ID, LoginName = group.LoginName, DisplayName = group.Name, PrincipalType = SPPrincipalType.SharePointGroup };
            }
            return null;
        }

        /// <summary>The users of the web's group with that name.</summary>
        public static SPPrincipalInfo[] GetPrincipalsInGroup(SPWeb web, string input, int maxCount, out bool reachedMaxCount)
        {
            SPGroup group = web.SiteGroups.FirstOrDefault(g => string.Equals(g.LoginName, input, StringComparison.OrdinalIgnoreCase));
            SPPrincipalInfo[] infos = group == null ? new SPPrincipalInfo[0] : group.Users.Take(maxCount)
                .Select(u => new SPPrincipalInfo { PrincipalId = u.ID, LoginName = u.LoginName, DisplayName = u.Name, Email = u.Email, PrincipalType = SPPrincipalType.User }).ToArray();
            reachedMaxCount = group != null && group.Users.Count > maxCount;
            return infos;
        }

        /// <summary>
        /// A folder of the SharePoint install (e.g. "TEMPLATE\\XML") under SHAREPOINT_STUB_HIVE,
        /// default %APPDATA%/SharePointStub/Hive.
        /// </summary>
        public static string GetGenericSetupPath(string strSubdir)
        {
            string hive = Environment.GetEnvironmentVariable("SHAREPOINT_STUB_HIVE");
            if (string.IsNullOrEmpty(hive))
                hive = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SharePointStub", "Hive");
            return Path.Combine(hive, (strSubdir ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>No form digest is posted to this process, so there is none to refuse.</summary>
        public static bool ValidateFormDigest() { return true; }

        public static bool Redirect(string url, SPRedirectFlags flags, System.Web.HttpContext context)
        {
            return Redirect(url, flags, context, null);
        }

        /// <summary>
        /// Among the flags, only RelativeToLayoutsPage has an effect. CheckUrl, Trusted and
        /// UseSource are ignored, so the URL is not validated before redirecting.
        /// </summary>
        public static bool Redirect(string url, SPRedirectFlags flags, System.Web.HttpContext context, string queryString)
        {
            if ((flags & SPRedirectFlags.RelativeToLayoutsPage) != 0)
                url = "/_layouts/15/" + url.TrimStart('/');
            if (!string.IsNullOrEmpty(queryString))
                url += (url.Contains("?") ? "&" : "?") + queryString;
            context.Response.Redirect(url, false);
            return true;
        }

        public static string CreateISO8601DateTimeFromSystemDateTime(DateTime dtIn)
        {
            return dtIn.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sends through the farm's outbound SMTP server (SHAREPOINT_STUB_SMTP_HOST, default localhost);
        /// false when it can't be sent.
        /// </summary>
        public static bool SendEmail(SPWeb web, bool fAppendHtmlTag, bool fHtmlEncode, string to, string subject, string htmlBody, bool appendFooter)
        {
            try
            {
                Administration.SPAdministrationWebApplication admin = Administration.SPAdministrationWebApplication.Local;
                using (var message = new System.Net.Mail.MailMessage(admin.OutboundMailSenderAddress, to.Replace(';', ','), subject, fHtmlEncode ? System.Web.HttpUtility.HtmlEncode(htmlBody) : htmlBody))
                using (var client = new System.Net.Mail.SmtpClient(admin.OutboundMailServiceInstance.Server.Address))
                {
                    message.IsBodyHtml = true;
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex) when (ex is System.Net.Mail.SmtpException || ex is FormatException || ex is InvalidOperationException)
            {
                return false;
            }
        }

        public static bool SendEmail(SPWeb web, bool fAppendHtmlTag, bool fHtmlEncode, string to, string subject, string htmlBody)
        {
            return SendEmail(web, fAppendHtmlTag, fHtmlEncode, to, subject, htmlBody, false);
        }

        /// <summary>
        /// Folder of the farm's resource files ({file}.resx, {file}.{culture}.resx); from
        /// SHAREPOINT_STUB_RESOURCES, default %APPDATA%/SharePointStub/Resources.
        /// </summary>
        public static string ResourcesFolder
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SHAREPOINT_STUB_RESOURCES");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SharePointStub", "Resources");
                return path;
            }
        }

        /// <summary>
        /// Resolves "$Resources:file,key" from the resource file of the language, then the neutral one;
        /// anything not found is given back unchanged.
        /// </summary>
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            if (source == null || !source.StartsWith("$Resources:", StringComparison.OrdinalIgnoreCase))
                return source;
            string[] parts = source.Substring("$Resources:".Length).Split(new[] { ',' }, 2);
            string file = parts.Length == 2 ? parts[0] : defaultResourceFile;
            string key = parts[parts.Length - 1];
            string culture = string.Empty;
            try { culture = CultureInfo.GetCultureInfo((int)language).Name; } catch (CultureNotFoundException) { }
            foreach (string name in new[] { file + "." + culture + ".resx", file + ".resx" })
            {
                string path = Path.Combine(ResourcesFolder, name);
                if (!File.Exists(path))
                    continue;
                XElement data = XElement.Load(path).Elements("data").FirstOrDefault(d => (string)d.Attribute("name") == key);
                if (data != null)
                    return (string)data.Element("value");
            }
            return source;
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPRedirectFlags { Default = 0, CheckUrl = 1, Trusted = 2, RelativeToLayoutsPage = 4, UseSource = 8, DoNotEncodeUrl = 16, Static = 32 }

    [Flags]
    public enum SPPrincipalType { None = 0, User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8, All = 15 }

    [Flags]
    public enum SPPrincipalSource { None = 0, UserInfoList = 1, Windows = 2, MembershipProvider = 4, RoleProvider = 8, All = 15 }

    public class SPPrincipalInfo
    {
        public int PrincipalId { get; internal set; } = -1;
        public string LoginName { get; internal set; }
        public string DisplayName { get; internal set; }
        public string Email { get; internal set; }
        public SPPrincipalType PrincipalType { get; internal set; }
    }
}
