/*
 * Logout request that names the application. Its text form for app "X" is "ApplicationName is: X "
 * with a trailing space.
 */
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class LogoutRequestModel
    {
        [Required]
        public string ApplicationName { get; set; }

        public override string ToString()
        {
            return  "ApplicationName is: " + this.ApplicationName+" " ;
        }
    }

}
