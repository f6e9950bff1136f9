/*
 * Extends FormFile with a single settable FormZombie property named FormContentZombie.
 */
using MelriTro.SharedInfra.Models;

namespace MelriTro.WF.Services
{
    public class FormFileZombie : FormFile
    {
        public FormZombie FormContentZombie { get; set; }
    }
}
