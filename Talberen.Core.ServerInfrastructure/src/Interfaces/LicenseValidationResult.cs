using System.Xml.Linq;

namespace Talberen.Core.ServerInfrastructure.Interfaces
{
    /// <summary>
    /// Carries the result of a license check, with details when it is valid and an error message
    /// when it is not.
    /// </summary>
    public class LicenseValidationResult
    {
        /// <summary>
        /// Returns true if the license is valid else false.
        /// </summary>
        public bool LicenseValid { get; set; }
        /// <summary>
        /// Returns the license details if a license is found valid.
        /// </summary>
        public XDocument LicenseDetails { get; set; }
        /// <summary>
        /// Returns the error message if the license is not valid.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
