using System;
using System.IO;
using System.Xml.Serialization;
using Talberen.Solution;
using MelriTro.Solution.Properties;
using System.Globalization;

#pragma warning disable CS0618
namespace Talberen.Solution
{
    /// <summary>
    /// ====================
    /// Windows Form Element
    /// ====================
    /// </summary>
    [XmlInclude(typeof(FormViewIndexer))]
    [XmlInclude(typeof(FormViewIndexerValue))]
    public class FormModel : IFormModel
    {
        /// <summary>
        /// Catalog of indexer values by which views may be selected.
        /// </summary>
        private FormViewIndexerCollection formViewIndexers;
        /// <summary>
        /// The initial view loaded in environments that do not support multiple
        /// views or view selection.
        /// </summary>
        private Guid defaultFormViewId;
        /// <summary>
        /// Collection of form layouts.  A layout consists of some HTML.
        /// </summary>
        private FormViewModelCollection formViews = new FormViewModelCollection();

        public FormModel()
        {
        }

        public FormModel(string theFormDefinitionDirectory)
        {
            System.Diagnostics.Debug.Assert(theFormDefinitionDirectory != null, "Form directory cannot be null.");
            System.Diagnostics.Debug.Assert(new DirectoryInfo(theFormDefinitionDirectory).Exists, "Form directory must exist.");
            
            // The first view created becomes the default, because defaultFormViewId starts as
            // Guid.Empty.
            FormViewModel view = this.CreateFormView(Resources.InitialViewName);
            
            FormViewIndexerValueCollection initialIndexers = this.GetInitialIndexers();
            // The initial layout specifies XSLT but generates blank HTML.
            FormViewLayoutModel initialLayout = new FormViewLayoutModel("view1.xsl");
            
            view.AddLayout(initialIndexers, initialLayout);

            // When the parameterless constructor is used, formViewIndexers stays null until it is
            // set.
            this.formViewIndexers = new FormViewIndexerCollection();
            this.formViewIndexers.Add(SolutionConstants.FORM_VIEW_INDEXER_LOCALE);
            this.formViewIndexers.Add(SolutionConstants.FORM_VIEW_INDEXER_FORM_FACTOR);
        }

        ///<summary>
        /// A method called by the serializer to initialize new 
        /// FormViewModelCollection object after un-serializing the entire FormModel object. 
        /// Use of [OnDeserializing] method is avoided, since un-serializing happens before 
        /// the [OnDeserializing] call.
        ///</summary>
        internal void DeserializationSetup()
        {
            this.formViews.DeserializationSetup();
        }

        public IFormViewModel GetFormViewByName(string theName)
        {
            return this.formViews.GetFormViewByName(theName);
        }

        public IFormViewModel GetFormViewById(Guid theId)
        {
            return this.formViews[theId];
        }

        internal FormViewModel CreateFormView(string theName)
        {
            FormViewModel formView = new FormViewModel(theName);
            this.formViews.Add(formView);

            // Only the first view created becomes the default. Deleting that view does not reset
            // the default ID.
            if (this.defaultFormViewId == Guid.Empty)
            {
                this.defaultFormViewId = formView.Id;
            }
            return formView;
        }
        internal void DeleteFormView(Guid theId)
        {
            this.formViews.Delete(theId);
        }

        /// <summary>
        /// Gets whole set of actual form layouts, keyed by view name.
        /// </summary>
        public FormViewModelCollection FormViews
        {
            get { return formViews; }
            set { formViews = value; }
        }

        /// <summary>
        /// Gets whole set of form view indexers, keyed by indexer name.
        /// </summary>
        public FormViewIndexerCollection FormViewIndexers
        {
            get { return this.formViewIndexers; }
            set { this.formViewIndexers = value; }
        }

        public Guid DefaultFormViewId
        {
            get { return this.defaultFormViewId; }
            set { this.defaultFormViewId = value; }
        }

        /// <summary>
        /// Returns set of all form views.
        /// </summary>
        public IFormViewModel[] GetViews()
        {
            return this.formViews.ToArray();
        }

        public bool IsFormViewCreatable(string theName, out string theMessage, bool CheckForDuplicates)
        {
            // Throws NullReferenceException when theName is null. A name that is empty after
            // trimming is rejected.
            theName = theName.Trim();
            bool isAllowed = false;
            if (!String.IsNullOrEmpty(theName))
            {
                isAllowed = SolutionUtility.IsNameValid(theName);
            }
            theMessage = null;
            if (!isAllowed)
            {
                theMessage = Resources.InvalidName;
            }
            else if (CheckForDuplicates)
            {
                // The lookup uses the trimmed name, so " A " is found as a duplicate of "A".
                if (this.formViews.GetFormViewByName(theName) != null)
                {
                    theMessage = Resources.DuplicateName;
                    isAllowed = false;
                }
            }
            return isAllowed;
        }

        /// <summary>
        /// Gets the initial view defined for this solution.
        /// When the Talberen add-in loads a form it looks 
        /// for the default view if no indexers are supplied.  
        /// </summary>
        /// <returns>Initial view.</returns>
        public IFormViewModel GetDefaultFormView()
        {
            return this.GetFormViewById(this.defaultFormViewId);
        }

        /// <summary>
        /// Gets indexers for the initial view.
        /// </summary>
        /// <returns>Initial view indexers.</returns>
        public FormViewIndexerValueCollection GetInitialIndexers()
        {            
            FormViewIndexerValueCollection vis = new FormViewIndexerValueCollection();

            // The locale indexer takes the current culture's LCID as a decimal string, so the
            // initial layout depends on the machine's culture.
            vis.Add(new FormViewIndexerValue(SolutionConstants.FORM_VIEW_INDEXER_LOCALE, System.Globalization.CultureInfo.CurrentCulture.LCID.ToString()));
            vis.Add(new FormViewIndexerValue(SolutionConstants.FORM_VIEW_INDEXER_FORM_FACTOR, SolutionConstants.FormFactor.Large.ToString()));

            return vis;
        }
    }
}
#pragma warning restore CS0618
