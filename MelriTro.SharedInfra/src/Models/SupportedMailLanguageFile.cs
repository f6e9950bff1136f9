/*
 * Pairs a mail template file name with a language id, using public fields.
 */
namespace MelriTro.SharedInfra.Models
{
    public class SupportedMailLanguageFile
    {
        public string FileName;
        public int LanguageId;
    }
}
