/*
 * Holds one filter operation as four public fields, all set by the constructor: a unary flag,
 * precode, postcode and a type string.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class AsyncDataConnectionFilterOperation
    {

        public string precode;
        public string postcode;
        public string type;
        public bool unary;

        /// <summary>
        /// Parameter order differs from field order: the unary flag comes first here.
        /// </summary>
        public AsyncDataConnectionFilterOperation(bool unary, string precode, string postcode, string type)
        {
            
            this.unary = unary;
            this.precode = precode;
            this.postcode = postcode;
            this.type = type;
        }
        
    }
}
