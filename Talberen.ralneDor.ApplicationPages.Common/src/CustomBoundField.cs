using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Talberen.ralneDor.ApplicationPages.Common
{
    /// <summary>
    /// Grid column that puts one control, with the ID ControlID, in each data cell: a check box
    /// (ShowCheckBox), a text box (Editable) or a label, bound to the row's DataField value.
    /// Hidden columns stay in the row but are not shown. ToString gives the DataField.
    /// </summary>
    public class CustomBoundField : DataControlField
    {
        public string DataField { get; set; }
        public bool Editable { get; set; }
        public bool ShowCheckBox { get; set; }
        public bool Hidden { get; set; }
        public string ControlID { get; set; }

        protected override DataControlField CreateField() { return new CustomBoundField(); }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            base.InitializeCell(cell, cellType, rowState, rowIndex);
            if (cellType != DataControlCellType.DataCell)
            {
                cell.Visible = !Hidden;
                return;
            }
            Control control = ShowCheckBox ? new CheckBox() : Editable ? (Control)new TextBox() : new Label();
            control.ID = ControlID;
            control.DataBinding += BindControl;
            cell.Controls.Add(control);
            cell.Visible = !Hidden;
        }

        private void BindControl(object sender, EventArgs e)
        {
            Control control = (Control)sender;
            object value = DataBinder.GetPropertyValue(DataBinder.GetDataItem(control.NamingContainer), DataField);
            if (control is CheckBox)
                ((CheckBox)control).Checked = value != null && value != DBNull.Value && Convert.ToBoolean(value);
            else if (control is TextBox)
                ((TextBox)control).Text = Convert.ToString(value);
            else
                ((Label)control).Text = Convert.ToString(value);
        }

        public override string ToString() { return DataField; }
    }
}
