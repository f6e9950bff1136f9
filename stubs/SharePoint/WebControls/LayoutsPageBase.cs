// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;
using System.Linq;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>A page under _layouts; its web and site are those of the current SPContext.</summary>
    public class UnsecuredLayoutsPageBase : System.Web.UI.Page
    {
        public SPWeb Web { get { return SPContext.Current == null ? null : SPContext.Current.Web; } }

        public new SPSite Site { get { return SPContext.Current == null ? null : SPContext.Current.Site; } }
    }

    public class LayoutsPageBase : UnsecuredLayoutsPageBase
    {
    }

    public partial class SPGridView : GridView
    {
    }

    public class SPBoundField : BoundField
    {
    }

    public class InputFormSection : System.Web.UI.Control
    {
        public string Title { get; set; }
    }

    public class InputFormTextBox : TextBox
    {
    }

    public class EncodedLiteral : Literal
    {
    }

    public class DateTimeControl : System.Web.UI.Control
    {
        public DateTime SelectedDate { get; set; }
        public bool IsDateEmpty { get { return SelectedDate == DateTime.MinValue; } }
        /// <summary>
        /// Always true in this stub, while SharePoint's DateTimeControl reports false when the
        /// typed date cannot be read.
        /// </summary>
        public bool IsValid { get { return true; } }
    }

    /// <summary>An entry of a people picker: Key is the login name.</summary>
    public class PickerEntity
    {
        public string Key { get; set; }
        public string Description { get; set; }
        public bool IsResolved { get; set; }
    }

    /// <summary>A people picker; entries resolve against the users of the current web.</summary>
    public class PeopleEditor : WebControl
    {
        public ArrayList Entities { get; } = new ArrayList();
        public ArrayList ResolvedEntities { get; } = new ArrayList();
        public bool IsValid { get; private set; } = true;

        public void SetFocus() { Focus(); }

        public ArrayList Accounts { get { return new ArrayList(ResolvedEntities.Cast<PickerEntity>().Select(e => e.Key).ToList()); } }

        public PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            SPWeb web = SPContext.Current == null ? null : SPContext.Current.Web;
            // Only the login names of the current web's site users match here, ignoring case, and
            // nothing resolves without an SPContext; SharePoint's picker also searches the
            // directory.
            SPUser user = web == null ? null : web.SiteUsers.FirstOrDefault(u => string.Equals(u.LoginName, needsValidation.Key, StringComparison.OrdinalIgnoreCase));
            needsValidation.IsResolved = user != null;
            if (user != null)
                needsValidation.Description = user.LoginName;
            return needsValidation;
        }

        public void UpdateEntities(IList entities)
        {
            Entities.Clear();
            ResolvedEntities.Clear();
            foreach (PickerEntity e in entities)
            {
                Entities.Add(e);
                if (e.IsResolved)
                    ResolvedEntities.Add(e);
            }
        }

        public void Validate()
        {
            foreach (PickerEntity e in Entities)
                ValidateEntity(e);
            UpdateEntities(new ArrayList(Entities));
            IsValid = ResolvedEntities.Count == Entities.Count;
        }
    }
}
