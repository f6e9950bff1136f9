using System;

namespace Talberen.Solution
{
    /// <summary><para>
    /// A representation of a variant.
    /// </para>
    /// </summary>
    /// <seealso cref="Talberen.Solution.IDeploymentVariant"/>
    /// <seealso cref="Talberen.Solution.GuidIdentifiableCommon"/>
    public abstract class DeploymentVariant : GuidIdentifiableCommon, IDeploymentVariant, IGuidIdentifiable
    {


        /// <summary>
        /// <para>
        /// Contains the summary.
        /// </para>
        /// </summary>
        private string summary;

        /// <summary>
        /// <para>
        /// Contains the detail.
        /// </para>
        /// </summary>
        private string detail;

        /// <summary>
        /// <para>
        /// Contains the default value.
        /// </para>
        /// </summary>
        private string defaultValue;

        /// <summary>
        /// <para>
        /// Contains the source.
        /// </para>
        /// </summary>
        private string source;

        /// <summary>
        /// <para>
        /// See <see cref="Talberen.Solution.IDeploymentVariant.GetSignature"/>
        /// for documentation.
        /// </para>
        /// <para>
        /// This implementation is what's known as "Template Method" GOF pattern 
        /// where the pattern dictates a dependency on a certain abstract method 
        /// that a concrete subclass must override in order to provide a part of
        /// the whole implementation.
        /// </para>
        /// </summary>
        public abstract string GetSignature();

        /// <summary>
        /// <para>
        /// Constructs a new instance.
        /// </para>
        /// </summary>
        public DeploymentVariant()
        {
        }

        /// <summary>
        /// <para>
        /// Constructs a new instance having the specified summary,
        /// detail, default value and source.
        /// </para>
        /// </summary>
        public DeploymentVariant(string theSummary, string theDetail, string theDefaultValue, string theSource)
        {
            summary = theSummary;
            detail = theDetail;
            defaultValue = theDefaultValue;
            // The source is kept as a string so it serializes as text; GetSource parses it back.
            source = theSource;
        }

        /// <summary>
        /// <para>
        /// Gets or sets the summary.
        /// </para>
        /// </summary>
        /// <value>
        /// A <see cref="System.String"/> containing the summary.
        /// </value>
        public string Summary
        {
            get
            {
                return summary;
            }

            set
            {
                summary = value;
            }
        }

        /// <summary>
        /// <para>
        /// Gets or sets the detail.
        /// </para>
        /// </summary>
        /// <value>
        /// A <see cref="System.String"/> containing the detail.
        /// </value>
        public string Detail
        {
            get
            {
                return detail;
            }

            set
            {
                detail = value;
            }
        }

        /// <summary>
        /// <para>
        /// Gets or sets the default value.
        /// </para>
        /// </summary>
        /// <value>
        /// A <see cref="System.String"/> containing the default value.
        /// </value>
        public string DefaultValue
        {
            get
            {
                return defaultValue;
            }

            set
            {
                defaultValue = value;
            }
        }

        /// <summary>
        /// <para>
        /// Gets or sets the source.
        /// </para>
        /// </summary>
        /// <value>
        /// An <see cref="Talberen.Solution.DeploymentVariantSource"/> containing a
        /// source.
        /// </value>
        public string Source
        {
            get
            {
                return source;
            }

            set
            {
                source = value;
            }
        }

        /// <summary>
        /// <para>
        /// See <see cref="Talberen.Solution.IDeploymentVariant.GetSummary"/> 
        /// for documentation.
        /// </para>
        /// <para>
        /// This implementation is the non-overridable, non-virtual 
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public string GetSummary()
        {
            return summary;
        }

        /// <summary>
        /// <para>
        /// See <see cref="Talberen.Solution.IDeploymentVariant.GetDetail"/> 
        /// for documentation.
        /// </para>
        /// <para>
        /// This implementation is the non-overridable, non-virtual
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public string GetDetail()
        {
            return detail;
        }

        /// <summary>
        /// <para>
        /// See <see cref="Talberen.Solution.IDeploymentVariant.GetDefaultValue"/> 
        /// for documentation.
        /// </para>
        /// <para>
        /// This implementation is the non-overridable, non-virtual 
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public string GetDefaultValue()
        {
            return defaultValue;
        }

        /// <summary>
        /// <para>
        /// See <see cref="Talberen.Solution.IDeploymentVariant.GetSource"/> 
        /// for documentation.
        /// </para>
        /// <para>
        /// This implementation is the non-overridable, non-virtual 
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public DeploymentVariantSource GetSource()
        {
            // Throws when source is null or does not name an enum member, which also breaks every
            // GetSignature that calls it.
            return (DeploymentVariantSource)Enum.Parse(typeof(DeploymentVariantSource), source.Trim());
        }
    }

}
