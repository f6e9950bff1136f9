/*
 * Plain settings for one script mapping: operation and script names, credentials, authentication
 * choices, and flags for repeating, validation and third-party WSDL use. It has no logic of its
 * own.
 */
namespace Talberen.Composer
{ 
    public class ScriptMapping
    {
        public string Description { get; set; }
        public string Domain { get; set; }
        public string GroupName { get; set; }
        public bool IsRepeating { get; set; }
        public bool IsThirdPartyWSDL { get; set; }
        public bool IsWindowsAuthentication { get; set; }
        public string Name { get; set; }
        public string OperationName { get; set; }
        public string Password { get; set; }
        public string ScriptName { get; set; }
        public bool UseSAPCredentials { get; set; }
        public string Username { get; set; }
        public bool Validate { get; set; }

    }
}
