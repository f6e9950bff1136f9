/*
 * Login request that must name a non-blank application. ToString returns "ApplicationName is: "
 * followed by the name and a trailing space.
 */
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class LoginRequestModel
    {
        [Required]
        public string ApplicationName { get; set; }

        public override string ToString()
        {
            return "ApplicationName is: " + ApplicationName + " " ;
        }
    }
}
