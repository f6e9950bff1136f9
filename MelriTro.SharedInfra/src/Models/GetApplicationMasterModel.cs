/*
 * One key-value string pair, with no validation on either part.
 */
using System.ComponentModel.DataAnnotations;
namespace MelriTro.SharedInfra.Models
{
    public class GetApplicationMasterModel
    {
        public string Key { get; set; }
        public string Value { get; set; }

    }
}
