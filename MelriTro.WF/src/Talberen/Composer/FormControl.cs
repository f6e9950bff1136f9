/*
 * Data holder for a form control: label and its id, type, number, image source, and a
 * FormComponent list.
 */
using System.Collections.Generic;
namespace Talberen.Composer {
	public class FormControl : FormElement {
		public string label { get; set; }
		public string labelId { get; set; }
		public string type { get; set; }
		public int controlNumber { get; set; }
		public string img_src { get; set; }
		public IList<FormComponent> Component { get; set; }
	}
}
