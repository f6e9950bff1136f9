/*
 * Lookup of process status codes to descriptions in WF_ProcessStatus; by EF6 convention, the int
 * key is database-generated.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL
{
    [Table("WF_ProcessStatus")]
    public class ProcessStatus
    {

        [Key]
        public int Code { get; set; }

        [Required]
        [StringLength(50)]
        public string Description { get; set; }



    }
}
