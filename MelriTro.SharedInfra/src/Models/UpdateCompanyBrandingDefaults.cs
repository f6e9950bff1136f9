/*
 * Application default update that also carries two logo values as strings.
 */
namespace MelriTro.SharedInfra.Models
{
    public class UpdateCompanyBrandingDefaults : UpdateApplicationDefaults
    {
        public string CompanyLogo { get; set; }
        public string HeaderLogo { get; set; }
    }
}
