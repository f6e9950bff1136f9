/*
 * Base data holder for form elements: id, name, element type, and view and group numbers.
 */
namespace Talberen.Composer
{
    public class FormElement
    {
        public string id { get; set; }
        public string name{ get; set; }
        public string elementType { get; set; }
        public int viewNumber { get; set; }
        public int groupNumber { get; set; }

    }
}
