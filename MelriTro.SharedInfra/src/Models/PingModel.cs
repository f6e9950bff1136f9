/*
 * Carries the authentication mode string returned by a ping.
 */
namespace MelriTro.SharedInfra.Models
{
    public class PingModel
    {
        public string AuthMode { get; set; }
    }
}
