using Talberen.WSDLParsingEngine;
using System.Collections;

namespace MelriTro.WF
{
    /// <summary>
    /// Basic InfoPath Element interface.
    /// </summary>
    public interface IInfoPathElement
    {
        #region operations

        /// <summary>
        /// Accept interal visitor visitor.
        /// </summary>
        /// <param name="v"></param>
        void Visit (InfoPathElementVisitorContext theContext, IInfoPathElementVisitor v);
       
        #endregion

        #region properties

        /// <summary>
        /// Get parent element.
        /// </summary>
        IInfoPathElement Parent 
        {
            // Read-only here; this interface offers no way to reparent an element.
            get;
        }

        /// <summary>
        /// Get children.
        /// </summary>
        System.Collections.ArrayList Children
        {
            // A non-generic ArrayList, so nothing restricts its items to IInfoPathElement and
            // readers must cast each child.
            get;
        }

        /// <summary>
        /// Get/Set data type.
        /// </summary>
        string DataType
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set InfoPath field name.
        /// </summary>
        string InfoPathFieldName
        {
            get;
            set;
        }

        /// <summary>
        /// Get end point field name.
        /// </summary>
        string WebServiceFieldName    
        {
            // Unlike InfoPathFieldName this has no setter, so the endpoint name is fixed by the
            // implementation.
            get;
        }

        /// <summary>
        /// Returns true if field is repeating, false otherwise.
        /// </summary>
        bool Repeating
        {
            // Read-only, unlike Active, which callers may toggle.
            get;
        }

        /// <summary>
        /// Ger/Set active state.
        /// </summary>
        bool Active
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set default value.
        /// </summary>
        string DefaultValue
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set element scope (optional, required, readonly).
        /// </summary>
        Talberen.WSDLParsingEngine.InfopathElementScope ElementScope
        {
            // Uses the parsing engine's enum, so this interface cannot compile without
            // Talberen.WSDLParsingEngine.
            get;
            set;
        }

        /// <summary>
        /// Get/Set length.
        /// </summary>
         int FieldLength
        {
            // Any int is accepted; the interface sets no range.
            get;
            set;
        }
        #endregion
    }

    /// <summary>
    /// Visitor interface facilitating the implememtation
    /// of the visitor pattern for particualr implementation of IInfoPathElement interface.
    /// </summary>
    public interface IInfoPathElementVisitor 
    {
        
        #region operations

        /// <summary>
        /// Visitor method suitable for the field type.
        /// </summary>
        void Visit (InfoPathElementVisitorContext theContext, InfoPathElementFieldImpl theElement);

        /// <summary>
        /// Visitor method suitable for the group type.
        /// </summary>
        void Visit (InfoPathElementVisitorContext theContext, InfoPathElementGroupImpl theElement);

        #endregion
    }
}
