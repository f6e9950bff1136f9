/*
 * A labelled rule holding a type and a code string.
 */
namespace Talberen.Composer
{
    public class Rule
    {
        public string label { get; set; }
        public string type { get; set; }
        public string code { get; set; }
        
    }
}
