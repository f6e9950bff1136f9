/*
 * Gives the license edition names as string constants; some contain spaces, and C# inlines their
 * values into each caller at compile time.
 */
namespace MelriTro.SharedInfra.Constant
{
    public struct EnterpriseLicenses
    {
        public const string EnterpriseStudio = "Enterprise Studio";
        public const string Professional = "Professional";
        public const string Standard = "Standard";
        public const string Reviewer = "Reviewer";
        public const string Central = "Central";
        public const string Server = "Server";
    }
}
