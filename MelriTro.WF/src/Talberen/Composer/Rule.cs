/*
 * Plain data holder for a rule's label, type and code strings.
 */
namespace Talberen.Composer {
    public class Rule {
        public string label { get; set; }
        public string type { get; set; }
        public string code { get; set; }
    }
}
