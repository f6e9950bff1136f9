/*
 * Wraps one input file, with its bytes and display names, as a single result.
 */
namespace MelriTro.DAL.Entities
{
    public class InputFileProjectionEnt
    {
        public InputFileWithFileEnt InputFile { get; set; }
    }
}
