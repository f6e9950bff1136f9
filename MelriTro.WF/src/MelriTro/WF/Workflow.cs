/*
 * Holds two separate pieces: a process XML source that loads a workflow process when needed and
 * returns its state XML, and a tree of form elements walked by visitors. Field and group elements
 * add themselves to their parent's Children when constructed, so a tree is built top-down by
 * passing each new element its already-built parent. A group visit handles the group itself,
 * parent first, and then recurses, so every visitor sees a parent before its children. The
 * visitors collect mapping records, build an XSD schema and a sample or template XML document,
 * overwrite data types, or rename clashing fields. The name-adjustment visitor edits the schema
 * and sample documents it was given in place, and renames or deactivates elements in the tree it
 * walks, so later traversals see those changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Mail;
using System.Net.Http;
using System.Web;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.Workflow.Shared;
using Newtonsoft.Json;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using System.Security.Cryptography;
using AutoMapper;
using WSDLParsingEngine = Talberen.WSDLParsingEngine;


namespace MelriTro.WF
{
    #region XmlSourceImpl
    /// <summary>
    /// Implements IXmlSource by delegating to the injected process service and workflow XML data
    /// source, turning their asynchronous calls into one blocking call that returns the process
    /// state XML.
    /// </summary>
    public class XmlSourceProcessImpl : IXmlSource
    {
        /// <summary>
        /// Holds the id given to Setvalue or to the second constructor; GetXml takes its process id
        /// as a parameter instead.
        /// </summary>
        private Guid processId
        {
            get;
            set;
        }

        private FinxContext bradadorContext
        {
            get;
            set;
        }

        private IUserService userService
        {
            get;
            set;
        }

        /// <summary>
        /// Assigned only by the dependency-injection constructor, and GetXml calls through both
        /// this field and the next one.
        /// </summary>
        private Workflow.IProcessService processService = null;
        private WF.Interfaces.IWorkflowXmlDataSource workflowXmlDataSource = null;

        //constructor for DI
        public XmlSourceProcessImpl(IUserService userservice, FinxContext bradadorContext, Workflow.IProcessService processService, Interfaces.IWorkflowXmlDataSource workflowXmlDataSource)
        {
            this.workflowXmlDataSource = workflowXmlDataSource;
            this.processService = processService;
            this.workflowXmlDataSource = workflowXmlDataSource;
        }

        /// <summary>
        /// Stores only the id; the process model argument is not kept.
        /// </summary>
        public void Setvalue(Guid theProcessId, WFProcessModel theProcess)
        {
            processId = theProcessId;
        }

        public XmlSourceProcessImpl(Guid theProcessId, WFProcessModel theProcess)
        {
            this.processId = theProcessId;
            this.userService = userService;
            this.bradadorContext = bradadorContext;
        }

        /// <summary>
        /// When theProcess is null it is loaded synchronously by theProcessId. Its definition model
        /// and the process itself are then passed to GetProcessStateXml, with the last two
        /// arguments null. The caller blocks until the XML string is ready.
        /// </summary>
        public string GetXml(WFContext theContext, SVDateTime svDT, Guid theProcessId, WFProcessModel theProcess)
        {
            if (theProcess == null)
            {
                // Reading .Result blocks until the lookup finishes, and a faulted lookup surfaces
                // here wrapped in an AggregateException.
                theProcess = processService.GetProcess(theProcessId).Result;
            }

            // Task.Run starts the asynchronous call on the thread pool, so its continuations do
            // not need the calling thread, which the Wait below keeps blocked.
            var task = Task.Run(async () => await workflowXmlDataSource.GetProcessStateXml(theContext, theProcess.WFProcDefModel, theProcess, null, null));
            // Wait rethrows any failure from GetProcessStateXml wrapped in an AggregateException,
            // so the caller never receives a partial result.
            task.Wait();
            return task.Result;
        }
    }
    #endregion

    #region InfoPathElements
    /// <summary>
    /// Shared state for field and group nodes: the parent link, the form-side and web-service-side
    /// names, the repeating flag, the default value, the scope and the field length. The parent is
    /// fixed at construction, while the children list is the same mutable instance that subclass
    /// constructors append to.
    /// </summary>
    public class InfoPathElementCommon
    {
        ///<summary>
        /// The reference to my parent element
        /// </summary>
        private IInfoPathElement parent;

        /// <summary>
        /// The ComboserForm type e.g. SVString 
        /// </summary>
        private string dataType;

        /// <summary>
        /// The name in the InfoPath document
        /// </summary>
        private string infoPathField;

        /// <summary>
        /// The name on the WebService
        /// </summary>
        private string webServiceField;

        /// <summary>
        /// If the field is an array
        /// </summary>
        private bool repeating;

        /// <summary>
        /// Overwritten by the constructor. When empty or null, AddNode leaves the created XML node
        /// without text.
        /// </summary>
        private string defaultValue = string.Empty;




        /// <summary>
        /// The possible children
        /// </summary>
        private ArrayList children = new ArrayList();

        /// <summary>
        /// Every constructor overwrites this default with the scope it is given, and CopyPath
        /// carries the scope over into copies.
        /// </summary>
        private WSDLParsingEngine.InfopathElementScope objElementScope = WSDLParsingEngine.InfopathElementScope.Unknown;

        /// <summary>
        /// The constructor replaces this default, and the mapping visitor copies the value into
        /// each mapping record.
        /// </summary>
        private int fieldLength = 255;

        /// <summary>
        /// Only stores values. Adding the new element to the parent's Children is left to the
        /// subclass constructors.
        /// </summary>
        public InfoPathElementCommon(IInfoPathElement theParent, string theDataType, string theInfoPathField, string theWebServiceField, bool theRepeating, string theDefaultValue, WSDLParsingEngine.InfopathElementScope pobjElementScope, int pintFieldLength)
        {
            parent = theParent;
            dataType = theDataType;
            infoPathField = theInfoPathField;
            webServiceField = theWebServiceField;
            repeating = theRepeating;
            defaultValue = theDefaultValue;
            this.objElementScope = pobjElementScope;
            this.fieldLength = pintFieldLength;
        }

        public IInfoPathElement Parent
        {
            get
            {
                return this.parent;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so subclass constructors register children by
        /// adding to it directly.
        /// </summary>
        public ArrayList Children
        {
            get
            {
                return this.children;
            }
        }

        public string DataType
        {
            get
            {
                return this.dataType;
            }
            set
            {
                this.dataType = value;
            }
        }

        /// <summary>
        /// The name-adjustment visitor renames elements through this setter. Because GetPath is
        /// built from these names, a rename also changes the XPath of every descendant.
        /// </summary>
        public string InfoPathFieldName
        {
            get
            {
                return this.infoPathField;
            }
            set
            {
                this.infoPathField = value;
            }
        }

        /// <summary>
        /// Read-only, so after the form-side name gets a numeric suffix, mapping records still pair
        /// the new name with the unchanged web service name.
        /// </summary>
        public string WebServiceFieldName
        {
            get
            {
                return this.webServiceField;
            }
        }
        public bool Repeating
        {
            get
            {
                return this.repeating;
            }
        }

        public string DefaultValue
        {
            get
            {
                return this.defaultValue;
            }
            set
            {
                this.defaultValue = value;
            }
        }

        public WSDLParsingEngine.InfopathElementScope ElementScope
        {
            get
            {
                return this.objElementScope;
            }
            set
            {
                this.objElementScope = value;
            }
        }

        public int FieldLength
        {
            get
            {
                return this.fieldLength;
            }
            set
            {
                this.fieldLength = value;
            }
        }

    }


    /// <summary>
    /// Pairs an element type with a name; only the name can change after construction.
    /// </summary>
    public class InfoPathElementDescriptor
    {
        /// <summary>
        /// The type of element I am
        /// </summary>
        private InfoPathElementType elementType;

        /// <summary>
        /// The name of the element I am
        /// </summary>
        private string name;

        public InfoPathElementDescriptor(InfoPathElementType theElementType, string theName)
        {
            this.elementType = theElementType;
            this.name = theName;
        }

        public InfoPathElementType ElementType
        {
            get
            {
                return this.elementType;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
    }


    /// <summary>
    /// Leaf element of the tree. Its Active flag decides whether any visitor sees it, and its extra
    /// fields feed only the schema visitor's type, nillable, occurrence and enumeration output.
    /// </summary>
    public class InfoPathElementFieldImpl : InfoPathElementCommon, IInfoPathElement
    {
        /// <summary>
        /// Determines whether the element is active
        /// </summary>
        private bool active = true;
        /// <summary>
        /// Determines the element type (only used for schema generation
        /// such as form:StringType)
        /// </summary>
        private string elementType;


        /// <summary>
        /// Used for the nillable attribute only when blnIsNillableSpecified is true; otherwise the
        /// schema visitor derives nillability from strMinOccurs.
        /// </summary>
        private bool blnIsNillable = true;
        private bool blnIsNillableSpecified = false;
        private bool blnIsEnum = false;
        private List<string> lstPossibleEnumValues = null;
        private string strEnumRestrictionType = string.Empty;
        /// <summary>
        /// Stays empty unless one of the two longest constructors supplies it. The schema visitor
        /// then treats empty like any value other than "0", which yields nillable="false" for
        /// non-string types.
        /// </summary>
        private string strMinOccurs = string.Empty;
        private string strMaxOccurs = string.Empty;



        /// <summary>
        /// Registering with the parent here means that constructing an element is enough to place
        /// it in the tree; a null parent makes it a root.
        /// </summary>
        public InfoPathElementFieldImpl(IInfoPathElement theParent, string theDataType, string theInfoPathField, string theWebServiceField, bool theRepeating, string theElementType, bool blnTempNillable, string theDefaultValue, WSDLParsingEngine.InfopathElementScope pobjElementScope, int pintfieldLength)
            : base(theParent, theDataType, theInfoPathField, theWebServiceField, theRepeating, theDefaultValue, pobjElementScope, pintfieldLength)
        {
            elementType = theElementType;

            this.blnIsNillable = blnTempNillable;

            if (theParent != null)
            {
                theParent.Children.Add(this);
            }
        }

        /// <summary>
        /// Same as the previous constructor, with an empty default value.
        /// </summary>
        public InfoPathElementFieldImpl(IInfoPathElement theParent, string theDataType, string theInfoPathField, string theWebServiceField, bool theRepeating, string theElementType, bool blnTempNillable, WSDLParsingEngine.InfopathElementScope pobjElementScope, int pintfieldLength) :
            this(theParent, theDataType, theInfoPathField, theWebServiceField, theRepeating, theElementType, blnTempNillable, string.Empty, pobjElementScope, pintfieldLength)
        {
        }
        /// <summary>
        /// Passes a null element type and nillable true, so the schema visitor declares the field
        /// as xsd:string and writes no nillable attribute. CopyPath uses this form for field
        /// copies.
        /// </summary>
        public InfoPathElementFieldImpl(IInfoPathElement theParent, string theDataType, string theInfoPathField, string theWebServiceField, bool theRepeating, WSDLParsingEngine.InfopathElementScope pobjElementScope, int pintfieldLength) :
            this(theParent, theDataType, theInfoPathField, theWebServiceField, theRepeating, null, true, pobjElementScope, pintfieldLength)
        {
        }

        /// <summary>
        /// Variant that also records minOccurs, maxOccurs and whether nillability was stated
        /// explicitly. The default value is empty.
        /// </summary>
        public InfoPathElementFieldImpl(IInfoPathElement theParent, string theDataType, string theInfoPathField, string theWebServiceField, bool theRepeating, string theElementType, bool blnTempNillable, string pstrMinOccurs, string pstrMaxOccurs, bool pblnIsNillableSpecified, WSDLParsingEngine.InfopathElementScope pobjElementScope, int pintfieldLength)
            : base(theParent, theDataType, theInfoPathField, theWebServiceField, theRepeating, string.Empty, pobjElementScope, pintfieldLength)
        {
            elementType = theElementType;

            this.blnIsNillable = blnTempNillable;

            if (theParent != null)
            {
                theParent.Children.Add(this);
            }

            this.strMinOccurs = pstrMinOccurs;
            this.strMaxOccurs = pstrMaxOccurs;
            this.blnIsNillableSpecified = pblnIsNillableSpecified;

        }

        /// <summary>
        /// Enumeration variant. When pblnIsEnum is true, the schema visitor uses the element type's
        /// local name as the simpleType name and writes one enumeration entry per string in
        /// plstPossibleEntries.
        /// </summary>
        public InfoPathElementFieldImpl(IInfoPathElement theParent, string theDataType, string theInfoPathField, string theWebServiceField, bool theRepeating, string theElementType, bool blnTempNillable, bool pblnIsEnum, List<string> plstPossibleEntries, string pstrEnumRestrictionType, string pstrMinOccurs, string pstrMaxOccurs, bool pblnIsNillableSpecified, WSDLParsingEngine.InfopathElementScope pobjElementScope, int pintfieldLength)
            : base(theParent, theDataType, theInfoPathField, theWebServiceField, theRepeating, string.Empty, pobjElementScope, pintfieldLength)
        {
            elementType = theElementType;

            this.blnIsNillable = blnTempNillable;

            if (theParent != null)
            {
                theParent.Children.Add(this);
            }

            this.blnIsEnum = pblnIsEnum;
            this.lstPossibleEnumValues = plstPossibleEntries;
            this.strEnumRestrictionType = pstrEnumRestrictionType;
            this.strMinOccurs = pstrMinOccurs;
            this.strMaxOccurs = pstrMaxOccurs;
            this.blnIsNillableSpecified = pblnIsNillableSpecified;
        }

        /// <summary>
        /// Because inactive fields are skipped here, every visitor ignores a field that the
        /// name-adjustment visitor has deactivated for reusing an existing typed declaration.
        /// </summary>
        public void Visit(InfoPathElementVisitorContext theContext, IInfoPathElementVisitor v)
        {
            /* 
            * Only visit if I am active
            */
            if (this.Active)
                v.Visit(theContext, this);
        }

        /// <summary>
        /// Gets or sets the value of Active, if false the element is not included in the final webservice
        /// </summary>
        public bool Active
        {
            get
            {
                return this.active;
            }
            set
            {
                this.active = value;
            }
        }

        public string ElementType
        {
            get
            {
                return this.elementType;
            }
        }

        public bool IsNillable
        {
            get
            {
                return this.blnIsNillable;
            }
        }

        public string MinOccurs
        {
            get
            {
                return this.strMinOccurs;
            }
        }

        public string MaxOccurs
        {
            get
            {
                return this.strMaxOccurs;
            }
        }

        public bool IsEnum
        {
            get
            {
                return this.blnIsEnum;
            }
        }

        public bool IsNillableSpecified
        {
            get
            {
                return this.blnIsNillableSpecified;
            }
        }

        public List<string> PossibleEnumEntries
        {
            get
            {
                return this.lstPossibleEnumValues;
            }
        }

        public string EnumRestrictionType
        {
            get
            {
                return this.strEnumRestrictionType;
            }
        }


    }

    /// <summary>
    /// Container element. Its activity is derived from its direct children, and its Repeating flag
    /// makes the schema visitor write maxOccurs="unbounded".
    /// </summary>
    public class InfoPathElementGroupImpl : InfoPathElementCommon, IInfoPathElement
    {
        /// <summary>
        /// Read by the schema visitor: when true, the group's ref points at the section named in
        /// strParentRepeatingSectionName instead of at the group's own name.
        /// </summary>
        private bool blnIsUnending = false;
        private string strParentRepeatingSectionName = string.Empty;


        public InfoPathElementGroupImpl(IInfoPathElement theParent, string theDataType, string theInfoPathField, string theWebServiceField, WSDLParsingEngine.InfopathElementScope pobjElementScope, int pintfieldLength) :
            this(theParent, theDataType, theInfoPathField, theWebServiceField, false, pobjElementScope, pintfieldLength)
        {
        }

        /// <summary>
        /// Registers with the parent just as fields do, so groups and fields share one children
        /// list in creation order.
        /// </summary>
        public InfoPathElementGroupImpl(IInfoPathElement theParent, string theDataType, string theInfoPathField, string theWebServiceField, bool theRepeating, WSDLParsingEngine.InfopathElementScope pobjElementScope, int pintfieldLength)
            : base(theParent, theDataType, theInfoPathField, theWebServiceField, theRepeating, string.Empty, pobjElementScope, pintfieldLength)
        {
            if (theParent != null)
            {
                theParent.Children.Add(this);
            }
        }

        /// <summary>
        /// Pre-order traversal: the group is handled before its children, so the schema and sample
        /// visitors find the parent's node by name or path when they process a child.
        /// </summary>
        public void Visit(InfoPathElementVisitorContext theContext, IInfoPathElementVisitor v)
        {
            /* 
            * Only visit myself if I am active, then recurse into the children
            */
            if (this.Active)
                v.Visit(theContext, this);
            // Recursing even when the group is inactive has no effect: a group is inactive only
            // when no direct child is active, so by the same rule every descendant field is
            // inactive and skips itself.
            foreach (IInfoPathElement c in this.Children)
            {
                c.Visit(theContext, v);
            }
        }

        /// <summary>
        /// Gets the value of Active, true if any child is active
        /// </summary>
        public bool Active
        {
            get
            {
                // A group with no children is inactive. Example: for children A (inactive) and B
                // (active), the loop stops at B and returns true.
                bool isActive = false;

                ArrayList children = this.Children;

                foreach (IInfoPathElement child in children)
                {
                    if (child.Active)
                    {
                        isActive = true;
                        break;
                    }
                }

                return isActive;
            }
            // Assignments are ignored; activity always follows the children.
            set
            {

            }
        }

        public bool IsUnendingSection
        {
            get
            {
                return blnIsUnending;
            }
        }
        public string ParentUnedndingSection
        {
            get
            {
                return strParentRepeatingSectionName;
            }
        }


    }

    /// <summary>
    /// Helpers shared by the visitors. GetPath turns an element's ancestry into an XPath fragment,
    /// and AddNode creates a missing XML node under its parent.
    /// </summary>
    public class InfoPathElementVisitorCommon
    {
        /// <summary>
        /// Namespace URI given to the "my"-prefixed elements that AddNode creates; the schema
        /// visitor does not set it because it creates only xsd elements.
        /// </summary>
        protected string myNamespace;
        /// <summary>
        /// Walks from the element up to the root, prepending each "my:"-prefixed name. Example:
        /// field Qty under group Lines under group Order gives "my:Order/my:Lines/my:Qty". A null
        /// element gives an empty string.
        /// </summary>
        protected string GetPath(IInfoPathElement theElement)
        {
            string path = "";

            for (; theElement != null; theElement = theElement.Parent)
            {
                string theInfoPathField = theElement.InfoPathFieldName;

                if (path.Length > 0)
                {
                    path = "/" + path;
                }

                path = "my:" + theInfoPathField + path;
            }

            return path;

        }

        /// <summary>
        /// Adds one node per element, under the node at its parent's path below /my:myFields,
        /// unless a node already sits at that exact path. It relies on the parent node existing,
        /// which pre-order group visits ensure; if the parent is absent, the lookup returns null
        /// and the append throws.
        /// </summary>
        protected void AddNode(InfoPathElementVisitorContext theContext, XmlDocument theXmlDocument, IInfoPathElement theElement)
        {
            // The "my" prefix in the XPath expressions below is resolved through the manager built
            // from this document by the shared utility.
            XmlNamespaceManager nm = SharedInfra.Services.Utils.LoadXmlNamespace(theXmlDocument);

            XmlNode node;
            // Path of the parent only. A top-level field Name therefore gives
            // "/my:myFields/my:Name", and one under Order gives "/my:myFields/my:Order/my:Name".
            string path = GetPath(theElement.Parent);

            /* 
            * Does the node already exist
            */
            node = theXmlDocument.SelectSingleNode("/my:myFields/" + path + (path.Length > 0 ? "/" : "") + "my:" + theElement.InfoPathFieldName, nm);

            // An existing node is left untouched, so visiting the same tree twice adds nothing and
            // keeps any existing text.
            if (node == null)
            {

                /*
                * Find the parent node to add it to
                */
                node = theXmlDocument.SelectSingleNode("/my:myFields" + (path.Length > 0 ? "/" : "") + path, nm);

                // Created with the "my" prefix in myNamespace, so the new node matches what later
                // XPath lookups through the namespace manager expect.
                XmlNode me = theXmlDocument.CreateElement("my", theElement.InfoPathFieldName, this.myNamespace);

                if (!string.IsNullOrEmpty(theElement.DefaultValue))
                {
                    me.InnerText = theElement.DefaultValue;
                }

                node.AppendChild(me);
            }
        }

    }



    /// <summary>
    /// Carries the ReuseElements flag read by the name-adjustment visitor. The contexts that
    /// visitor creates for its copied paths keep the default of false.
    /// </summary>
    public class InfoPathElementVisitorContext
    {
        /*
         * Whether or not to reuse elements in the schema, i.e. declare a type once and then
         * use ref="x". If your schema/xml has this kind of structure you need to set this to
         * true.
         */
        private bool reuseElements = false;

        public bool ReuseElements
        {
            get
            {
                return this.reuseElements;
            }
            set
            {
                this.reuseElements = value;
            }
        }


    }

    /// <summary>
    /// Appends one mapping record per active field, in traversal order. Groups add nothing.
    /// </summary>
    public class InfoPathElementVisitorMappingDataImpl : InfoPathElementVisitorCommon, IInfoPathElementVisitor
    {
        /// <summary>
        /// The collection I am gathering
        /// </summary>
        private SVRemotable.TalberenMappingDataCollection collection;

        public InfoPathElementVisitorMappingDataImpl(SVRemotable.TalberenMappingDataCollection theCollection)
        {
            this.collection = theCollection;
        }

        public void Visit(InfoPathElementVisitorContext theContext, InfoPathElementFieldImpl theElement)
        {
            // Records the field's current form-side name, which may already carry a suffix from
            // name adjustment, next to its original web service name.
            collection.Add(new SVRemotable.TalberenMappingData(theElement.DataType, theElement.InfoPathFieldName, theElement.WebServiceFieldName, theElement.Repeating, theElement.ElementType, theElement.FieldLength));
        }

        public void Visit(InfoPathElementVisitorContext theContext, InfoPathElementGroupImpl theElement)
        {
        }
    }

    /// <summary>
    /// For each active field, compares the tree against the sample document. A field that is
    /// missing or clashes gets a unique name where needed, and a copy of its ancestor chain is then
    /// run through new schema and sample visitors so both documents gain its nodes. A field that
    /// can reuse an existing typed declaration is deactivated instead.
    /// </summary>
    public class InfoPathElementVisitorNameAdjustmentImpl : InfoPathElementVisitorCommon, IInfoPathElementVisitor
    {
        /// <summary>
        /// An XML document that represents the schema
        /// </summary>
        private XmlDocument schemaXml;

        /// <summary>
        /// An XML document that represents the data inside the schema
        /// </summary>
        private XmlDocument sampleXml;

        /// <summary>
        /// Built once in the constructor and reused for every XPath query against the schema
        /// document.
        /// </summary>
        private XmlNamespaceManager schemaNm;

        /// <summary>
        /// Built once in the constructor and reused for every XPath query against the sample
        /// document.
        /// </summary>
        private XmlNamespaceManager sampleNm;

        public InfoPathElementVisitorNameAdjustmentImpl(XmlDocument theSchemaXml, XmlDocument theSampleXml, string theNamespace)
        {
            this.schemaXml = theSchemaXml;
            this.sampleXml = theSampleXml;
            this.schemaNm = SharedInfra.Services.Utils.LoadXmlNamespace(schemaXml);
            this.sampleNm = SharedInfra.Services.Utils.LoadXmlNamespace(sampleXml);
            this.myNamespace = theNamespace;
        }

        /// <summary>
        /// Builds a fresh chain of elements from the root down to theStart, each attached to the
        /// previous copy, and returns the root copy, so visiting it reaches only this chain and no
        /// siblings. Groups whose names appear elsewhere in the sample are renamed before they are
        /// copied.
        /// </summary>
        private IInfoPathElement CopyPath(IInfoPathElement theStart)
        {
            IInfoPathElement returnValue = null;

            // Collected from theStart upward, so the last entry is the root.
            ArrayList lst = new ArrayList();

            lst.Add(theStart);

            IInfoPathElement next = theStart.Parent;

            for (; next != null; next = next.Parent)
            {
                lst.Add(next);
            }

            IInfoPathElement parent = null;

            for (int i = 0, c = lst.Count; i < c; i++)
            {
                // Reading from the end builds the root copy first; each later copy is then
                // constructed with the previous one as its parent.
                IInfoPathElement parentCurrElement = (IInfoPathElement)lst[lst.Count - i - 1];
                IInfoPathElement current = null;

                // Field copies use the short constructor, which drops the element type, occurrence
                // and enumeration data, so the copied field is declared as xsd:string.
                if (parentCurrElement is InfoPathElementFieldImpl)
                {
                    current = new InfoPathElementFieldImpl(parent, parentCurrElement.DataType, parentCurrElement.InfoPathFieldName, parentCurrElement.WebServiceFieldName, parentCurrElement.Repeating, parentCurrElement.ElementScope, parentCurrElement.FieldLength);
                }
                else
                {
                    // The group name is first looked up anywhere in the sample; if it is absent,
                    // the group keeps its name and will be created.
                    XmlNode parentNode = sampleXml.SelectSingleNode("//my:" + parentCurrElement.InfoPathFieldName, sampleNm);

                    if (parentNode != null)
                    {
                        // If the name also exists at the group's own path, the existing node is
                        // reused as is.
                        string xpath = "/my:myFields/" + this.GetPath(parentCurrElement);

                        parentNode = sampleXml.SelectSingleNode(xpath, sampleNm);

                        // Here the name exists only under some other parent. The loop tries
                        // Name_1, Name_2 and so on until a name is unused; for example, if
                        // "Address" and "Address_1" exist, the result is "Address_2".
                        if (parentNode == null)
                        {
                            /*
                             * The refelent has changed, so un-refelent it
                             */
                            XmlNode xnd = sampleXml.SelectSingleNode("//my:" + parentCurrElement.InfoPathFieldName, sampleNm);
                            int max = 1;
                            string tempField = parentCurrElement.InfoPathFieldName;

                            while (xnd != null)
                            {
                                tempField = parentCurrElement.InfoPathFieldName + "_" + max.ToString();
                                xnd = sampleXml.SelectSingleNode("//my:" + tempField, sampleNm);
                                max++;
                            }

                            // Renames the original element as well, so descendant paths and later
                            // lookups in the original tree use the new name.
                            parentCurrElement.InfoPathFieldName = tempField;
                        }
                    }

                    current = new InfoPathElementGroupImpl(parent, parentCurrElement.DataType, parentCurrElement.InfoPathFieldName, parentCurrElement.WebServiceFieldName, parentCurrElement.Repeating, parentCurrElement.ElementScope, parentCurrElement.FieldLength);
                }

                // The copy just built becomes the parent of the next, lower element in the chain.
                parent = current;

                if (returnValue == null)
                {
                    returnValue = current;
                }
            }

            return returnValue;
        }


        /// <summary>
        /// Three cases. If the field's name exists nowhere in the sample, its chain is copied in
        /// under the current name. If the name exists elsewhere, the field is renamed and copied,
        /// unless reuse is allowed and a typed declaration exists, in which case it is deactivated.
        /// If the field already sits at its own path, it is renamed and copied only when its schema
        /// declaration has no type.
        /// </summary>
        public void Visit(InfoPathElementVisitorContext theContext, InfoPathElementFieldImpl theElement)
        {
            string path = this.GetPath(theElement);
            IInfoPathElement thePath = theElement;

            string xpath = "/my:myFields/" + path;

            // Exact lookup at /my:myFields followed by the field's full ancestry.
            XmlNode xnd = sampleXml.SelectSingleNode(xpath, sampleNm);

            if (xnd == null)
            {
                //If the node does not exist check its name
                XmlNode regular = sampleXml.SelectSingleNode("//my:" + thePath.InfoPathFieldName, sampleNm);

                // The name is unused anywhere, so no rename is needed and the copied chain creates
                // the missing nodes in both documents.
                if (regular == null)
                {
                    //if it does not exists at all then create in the right place
                    IInfoPathElement cloned = CopyPath(thePath);

                    InfoPathElementVisitorSchemaImpl clonedElementSchemaImpl = new InfoPathElementVisitorSchemaImpl(this.schemaXml);
                    cloned.Visit(new InfoPathElementVisitorContext(), clonedElementSchemaImpl);

                    InfoPathElementVisitorSampleImpl clonedElementSampleImpl = new InfoPathElementVisitorSampleImpl(this.sampleXml, this.myNamespace);
                    cloned.Visit(new InfoPathElementVisitorContext(), clonedElementSampleImpl);
                }
                else
                {
                    // Reuse is possible only when the context allows it, the field is not
                    // repeating and no ancestor is repeating; in every other case the field gets a
                    // suffixed name.
                    if (!theContext.ReuseElements || IsInsideRepeatingSection(thePath) || thePath.Repeating)
                    {
                        // Same suffix search as in CopyPath: if "Amount" exists and "Amount_1"
                        // does not, the field becomes "Amount_1".
                        regular = sampleXml.SelectSingleNode("//my:" + thePath.InfoPathFieldName, sampleNm);
                        int max = 1;
                        string i = thePath.InfoPathFieldName;
                        while (regular != null)
                        {
                            i = thePath.InfoPathFieldName + "_" + max.ToString();
                            regular = sampleXml.SelectSingleNode("//my:" + i, sampleNm);
                            max++;
                        }
                        // Renaming the original as well as the copy keeps this tree's names
                        // matching what the two documents will contain.
                        thePath.InfoPathFieldName = i;

                        IInfoPathElement cloned = CopyPath(thePath);

                        InfoPathElementVisitorSchemaImpl clonedElementSchemaImpl = new InfoPathElementVisitorSchemaImpl(this.schemaXml);
                        cloned.Visit(new InfoPathElementVisitorContext(), clonedElementSchemaImpl);

                        InfoPathElementVisitorSampleImpl clonedElementSampleImpl = new InfoPathElementVisitorSampleImpl(this.sampleXml, this.myNamespace);
                        cloned.Visit(new InfoPathElementVisitorContext(), clonedElementSampleImpl);


                    }
                    else
                    {
                        //else check that the types are the same or else make the refelent duplicate
                        xnd = schemaXml.SelectSingleNode("//xsd:element[@name='" + thePath.InfoPathFieldName + "']", schemaNm);

                        /*
                         * If it has no type then we cannot reuse
                         */
                        if (xnd.Attributes["type"] == null)
                        {
                            // The existing declaration has no type to share, so the field takes
                            // the first free suffixed name, for example "Total" becomes "Total_1",
                            // and is added at its own path.
                            int max = 1;
                            string i = thePath.InfoPathFieldName;

                            regular = sampleXml.SelectSingleNode("//my:" + i, sampleNm);

                            while (regular != null)
                            {
                                i = thePath.InfoPathFieldName + "_" + max.ToString();
                                regular = sampleXml.SelectSingleNode("//my:" + i, sampleNm);
                                max++;
                            }

                            thePath.InfoPathFieldName = i;

                            InfoPathElementVisitorSchemaImpl clonedElementSchemaImpl = new InfoPathElementVisitorSchemaImpl(this.schemaXml);
                            IInfoPathElement cloned = CopyPath(thePath);
                            cloned.Visit(new InfoPathElementVisitorContext(), clonedElementSchemaImpl);

                            InfoPathElementVisitorSampleImpl clonedElementSampleImpl = new InfoPathElementVisitorSampleImpl(this.sampleXml, this.myNamespace);
                            cloned.Visit(new InfoPathElementVisitorContext(), clonedElementSampleImpl);


                        }
                        else
                        {
                            // A typed declaration already exists, so the field uses it and no new
                            // nodes are added. Deactivating the field makes every later traversal
                            // skip it, and it can also make a parent group inactive.
                            thePath.Active = false;

                        }
                    }
                }
            }
            else
            {
                // The field already sits at its own path. Its top-level declaration is looked up
                // by name, and the code expects that declaration to exist in the schema.
                xnd = schemaXml.SelectSingleNode("//xsd:element[@name='" + thePath.InfoPathFieldName + "']", schemaNm);

                //If the node already has a type then dont copy
                if (xnd.Attributes["type"] == null)
                {
                    // An untyped declaration cannot hold a field's type, so the field is moved to
                    // a free suffixed name, for example "Code" becomes "Code_1", and its chain is
                    // copied into both documents.
                    int max = 1;
                    string fld = thePath.InfoPathFieldName;

                    XmlNode reg = sampleXml.SelectSingleNode("//my:" + fld, sampleNm);
                    while (reg != null)
                    {
                        fld = thePath.InfoPathFieldName + "_" + max.ToString();
                        reg = sampleXml.SelectSingleNode("//my:" + fld, sampleNm);
                        max++;
                    }
                    thePath.InfoPathFieldName = fld;

                    InfoPathElementVisitorSchemaImpl clonedElementSchemaImpl = new InfoPathElementVisitorSchemaImpl(this.schemaXml);
                    IInfoPathElement cloned = CopyPath(thePath);
                    cloned.Visit(new InfoPathElementVisitorContext(), clonedElementSchemaImpl);

                    InfoPathElementVisitorSampleImpl clonedElementSampleImpl = new InfoPathElementVisitorSampleImpl(this.sampleXml, this.myNamespace);
                    cloned.Visit(new InfoPathElementVisitorContext(), clonedElementSampleImpl);
                }
            }
        }

        /// <summary>
        /// Checks ancestors only, not the element itself. Example: a field under a non-repeating
        /// group inside a repeating group returns true at the second ancestor.
        /// </summary>
        private bool IsInsideRepeatingSection(IInfoPathElement pobjElement)
        {
            bool blnReturn = false;

            IInfoPathElement objParent = pobjElement.Parent;

            while (objParent != null)
            {
                if (objParent.Repeating)
                {
                    blnReturn = true;
                    break;
                }

                objParent = objParent.Parent;
            }

            return blnReturn;
        }
        /// <summary>
        /// Groups are not adjusted directly; they are renamed and copied only as part of a field's
        /// CopyPath.
        /// </summary>
        public void Visit(InfoPathElementVisitorContext theContext, InfoPathElementGroupImpl theElement)
        {
        }

    }

    /// <summary>
    /// Fills the given sample document with one node per visited element through AddNode, placing
    /// children under the nodes created for their parents.
    /// </summary>
    public class InfoPathElementVisitorSampleImpl : InfoPathElementVisitorCommon, IInfoPathElementVisitor
    {
        private System.Xml.XmlDocument xmlDocument;

        public InfoPathElementVisitorSampleImpl(System.Xml.XmlDocument theXmlDocument, string theNamespace)
        {
            this.xmlDocument = theXmlDocument;
            this.myNamespace = theNamespace;
        }

        /// <summary>
        /// The same document passed to the constructor, with the nodes added by visits.
        /// </summary>
        public System.Xml.XmlDocument Document
        {
            get
            {
                return this.xmlDocument;
            }
        }

        public void Visit(InfoPathElementVisitorContext theContext, InfoPathElementFieldImpl theElement)
        {
            AddNode(theContext, this.xmlDocument, theElement);
        }

        public void Visit(InfoPathElementVisitorContext theContext, InfoPathElementGroupImpl theElement)
        {
            AddNode(theContext, this.xmlDocument, theElement);
        }

    }

    /// <summary>
    /// Builds a flat XSD in the given document. Every element is declared once at schema level by
    /// name, and its parent's sequence holds a ref to it. Because parents are found by name, a
    /// parent must be declared before its children, which the pre-order group visit provides.
    /// </summary>
    public class InfoPathElementVisitorSchemaImpl : InfoPathElementVisitorCommon, IInfoPathElementVisitor
    {
        private System.Xml.XmlDocument xmlDocument;

        public InfoPathElementVisitorSchemaImpl(System.Xml.XmlDocument theXmlDocument)
        {
            this.xmlDocument = theXmlDocument;
        }

        public System.Xml.XmlDocument Document
        {
            get
            {
                return this.xmlDocument;
            }
        }

        public void Visit(InfoPathElementVisitorContext theContext, InfoPathElementFieldImpl theElement)
        {

            XmlDocument doc = this.xmlDocument;
            XmlNamespaceManager nm = SharedInfra.Services.Utils.LoadXmlNamespace(doc);
            XmlNode node;
            /*
             * Our current parent
             */
            string parent = "myFields";
            // A root element is referenced from the myFields declaration, which the schema must
            // already contain together with its complexType and sequence.
            if (theElement.Parent != null)
            {
                parent = theElement.Parent.InfoPathFieldName;
            }

            /*
             * We should have an element nodes for me
             */
            node = doc.SelectSingleNode("/xsd:schema/xsd:element[@name='" + parent + "']/xsd:complexType/xsd:sequence/xsd:element[@ref='my:" + theElement.InfoPathFieldName + "']", nm);

            // The ref is added only once per parent, and minOccurs or maxOccurs is written only
            // when the field carries a non-empty value.
            if (node == null)
            {
                /*
                 * If it doesnt exist create it
                 */
                node = doc.SelectSingleNode("/xsd:schema/xsd:element[@name='" + parent + "']/xsd:complexType/xsd:sequence", nm);
                // The xsd prefix is bound to the standard XML Schema namespace so that the XPath
                // lookups above match the new node.
                XmlNode element = doc.CreateElement("xsd", "element", "http://www.w3.org/2001/XMLSchema");

                node.AppendChild(element);

                XmlAttribute refAttr = doc.CreateAttribute("ref");
                refAttr.Value = "my:" + theElement.InfoPathFieldName;
                element.Attributes.Append(refAttr);

                if (!String.IsNullOrEmpty(theElement.MinOccurs))
                {
                    refAttr = doc.CreateAttribute("minOccurs");
                    refAttr.Value = theElement.MinOccurs;
                    element.Attributes.Append(refAttr);

                }

                if (!String.IsNullOrEmpty(theElement.MaxOccurs))
                {
                    refAttr = doc.CreateAttribute("maxOccurs");
                    refAttr.Value = theElement.MaxOccurs;
                    element.Attributes.Append(refAttr);
                }
            }

            /*
             * We should also have an element node named after me with my type
             */
            node = doc.SelectSingleNode("/xsd:schema/xsd:element[@name='" + theElement.InfoPathFieldName + "']", nm);

            // Declarations are keyed by name alone, so a second field with the same name shares
            // the first declaration; the name-adjustment visitor renames fields to keep them
            // apart.
            if (node == null)
            {
                /*
                 * If it doesnt create with a type
                 */
                node = doc.SelectSingleNode("/xsd:schema", nm);
                XmlNode element = doc.CreateElement("xsd", "element", "http://www.w3.org/2001/XMLSchema");

                node.AppendChild(element);

                XmlAttribute nameAttr = doc.CreateAttribute("name");
                nameAttr.Value = theElement.InfoPathFieldName;
                element.Attributes.Append(nameAttr);

                nameAttr = doc.CreateAttribute("type");

                // A null element type is declared as xsd:string.
                if (theElement.ElementType != null)
                {
                    nameAttr.Value = theElement.ElementType;
                }
                else
                {
                    nameAttr.Value = "xsd:string";
                }
                element.Attributes.Append(nameAttr);

                // The nillable attribute is written only for an explicit type other than
                // xsd:string. Example: for type xsd:int with nillability not specified, MinOccurs
                // "0" gives nillable="true" and "1" gives "false". Convert.ToString yields "True"
                // or "False", so the value is lowercased to match the XSD boolean form.
                if (theElement.ElementType != null && !theElement.ElementType.Equals("xsd:string"))
                {
                    nameAttr = doc.CreateAttribute("nillable");
                    bool blnIsNillableValue = true;

                    if (theElement.IsNillableSpecified)
                    {
                        blnIsNillableValue = theElement.IsNillable;
                    }
                    else
                    {
                        if (theElement.MinOccurs.Equals("0"))
                        {
                            blnIsNillableValue = true;
                        }
                        else
                        {
                            blnIsNillableValue = false;
                        }
                    }

                    nameAttr.Value = Convert.ToString(blnIsNillableValue).ToLower();
                    element.Attributes.Append(nameAttr);
                }
            }

            if (theElement.IsEnum)
            {
                // Takes the text after the first colon: "tns:Color" gives "Color". Without a
                // colon, IndexOf returns -1, the start index becomes 0, and the whole type name is
                // used.
                string enumName = theElement.ElementType.Substring(theElement.ElementType.IndexOf(":") + 1);

                node = doc.SelectSingleNode("//xsd:simpleType[@name='" + enumName + "']", nm);

                // Each enumeration simpleType is written once per name, with a restriction whose
                // base is EnumRestrictionType and one enumeration child per possible value.
                if (node == null)
                {
                    node = doc.SelectSingleNode("/xsd:schema", nm);
                    XmlNode element = doc.CreateElement("xsd", "simpleType", "http://www.w3.org/2001/XMLSchema");

                    node.AppendChild(element);

                    XmlAttribute nameAttr = doc.CreateAttribute("name");
                    nameAttr.Value = enumName;
                    element.Attributes.Append(nameAttr);

                    XmlNode enumStringChild = doc.CreateElement("xsd", "restriction", "http://www.w3.org/2001/XMLSchema");
                    element.AppendChild(enumStringChild);

                    XmlAttribute enumStringChildAttr = doc.CreateAttribute("base");
                    enumStringChildAttr.Value = theElement.EnumRestrictionType;
                    enumStringChild.Attributes.Append(enumStringChildAttr);

                    foreach (string possibleValue in theElement.PossibleEnumEntries)
                    {
                        XmlNode enumChild = doc.CreateElement("xsd", "enumeration", "http://www.w3.org/2001/XMLSchema");
                        enumStringChild.AppendChild(enumChild);

                        XmlAttribute childAttr = doc.CreateAttribute("value");
                        childAttr.Value = possibleValue;
                        enumChild.Attributes.Append(childAttr);
                    }
                }
            }
        }

        /// <summary>
        /// Declares the group at schema level with an empty complexType/sequence, which its
        /// children's visits then fill through the parent-name lookup. Its ref in the parent
        /// sequence always has minOccurs="0", plus maxOccurs="unbounded" when the group repeats.
        /// </summary>
        public void Visit(InfoPathElementVisitorContext theContext, InfoPathElementGroupImpl theElement)
        {

            XmlDocument doc = this.xmlDocument;
            XmlNamespaceManager nm = SharedInfra.Services.Utils.LoadXmlNamespace(doc);
            XmlNode node;
            /*
             * Our current parent
             */
            string parent = "myFields";
            if (theElement.Parent != null)
            {
                parent = theElement.Parent.InfoPathFieldName;
            }

            /*
             * We should have an element nodes for me
             */
            node = doc.SelectSingleNode("/xsd:schema/xsd:element[@name='" + parent + "']/xsd:complexType/xsd:sequence/xsd:element[@ref='my:" + theElement.InfoPathFieldName + "']", nm);

            if (node == null)
            {
                /*
                 * If it doesnt exist create it
                 */
                node = doc.SelectSingleNode("/xsd:schema/xsd:element[@name='" + parent + "']/xsd:complexType/xsd:sequence", nm);
                XmlNode element = doc.CreateElement("xsd", "element", "http://www.w3.org/2001/XMLSchema");

                node.AppendChild(element);

                XmlAttribute refAttr = doc.CreateAttribute("ref");
                // For an unending section the ref targets the enclosing repeating section's name
                // instead of this group's name.
                if (!theElement.IsUnendingSection)
                {
                    refAttr.Value = "my:" + theElement.InfoPathFieldName;
                }
                else
                {
                    /*
                     * For unending section we require the name of upper
                     * parent repeating section
                     */
                    refAttr.Value = "my:" + theElement.ParentUnedndingSection;
                }
                element.Attributes.Append(refAttr);

                refAttr = doc.CreateAttribute("minOccurs");
                refAttr.Value = "0";
                element.Attributes.Append(refAttr);

                if (theElement.Repeating)
                {
                    refAttr = doc.CreateAttribute("maxOccurs");
                    refAttr.Value = "unbounded";
                    element.Attributes.Append(refAttr);
                }
            }

            /*
             * We should also have an element node named after me with my type
             */
            node = doc.SelectSingleNode("/xsd:schema/xsd:element[@name='" + theElement.InfoPathFieldName + "']", nm);

            if (node == null)
            {
                /*
                 * If it doesnt create with a type
                 */
                node = doc.SelectSingleNode("/xsd:schema", nm);
                XmlNode element = doc.CreateElement("xsd", "element", "http://www.w3.org/2001/XMLSchema");

                node.AppendChild(element);

                XmlAttribute nameAttr = doc.CreateAttribute("name");
                nameAttr.Value = theElement.InfoPathFieldName;
                element.Attributes.Append(nameAttr);

                XmlNode complexTypeChild = doc.CreateElement("xsd", "complexType", "http://www.w3.org/2001/XMLSchema");
                element.AppendChild(complexTypeChild);

                XmlNode sequenceChild = doc.CreateElement("xsd", "sequence", "http://www.w3.org/2001/XMLSchema");
                complexTypeChild.AppendChild(sequenceChild);
            }

        }
    }



    /// <summary>
    /// Overwrites DataType on every active field with the value given to the constructor, except
    /// fields whose DataType is "AllowRun". Groups are left unchanged.
    /// </summary>
    public class InfoPathElementVisitorSetDataTypeImpl : InfoPathElementVisitorCommon, IInfoPathElementVisitor
    {

        private string dataType;

        public InfoPathElementVisitorSetDataTypeImpl(string theDataType)
        {
            this.dataType = theDataType;
        }

        public void Visit(InfoPathElementVisitorContext theContext, InfoPathElementFieldImpl theElement)
        {
            if (theElement.DataType != "AllowRun")
            {
                theElement.DataType = this.dataType;
            }
        }

        public void Visit(InfoPathElementVisitorContext theContext, InfoPathElementGroupImpl theElement)
        {
        }
    }

    /// <summary>
    /// Adds nodes to a template document exactly as the sample visitor does, through AddNode, so
    /// the template document ends up with the same structure.
    /// </summary>
    public class InfoPathElementVisitorTemplateImpl : InfoPathElementVisitorCommon, IInfoPathElementVisitor
    {
        private System.Xml.XmlDocument xmlDocument;

        public InfoPathElementVisitorTemplateImpl(System.Xml.XmlDocument theXmlDocument, string theNamespace)
        {
            this.xmlDocument = theXmlDocument;
            this.myNamespace = theNamespace;
        }

        public System.Xml.XmlDocument Document
        {
            get
            {
                return this.xmlDocument;
            }
        }

        public void Visit(InfoPathElementVisitorContext theContext, InfoPathElementFieldImpl theElement)
        {
            AddNode(theContext, this.xmlDocument, theElement);
        }

        public void Visit(InfoPathElementVisitorContext theContext, InfoPathElementGroupImpl theElement)
        {
            AddNode(theContext, this.xmlDocument, theElement);
        }

    }
    #endregion







}
