/*
 * Holds a named template string together with its last value and a modified flag.
 */
namespace Talberen.Composer
{ 
    public class NameTemplate
    {
        public string name { get; set; }
        public string template { get; set; }
        public string lastValue { get; set; }
        public string id { get; set; }
        public bool modified { get; set; }
    }
}
