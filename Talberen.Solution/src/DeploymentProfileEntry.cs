namespace Talberen.Solution
{

    /// <summary><para>
    /// A representation of an entry of a deployment profile.
    /// </para>
    /// </summary>
    /// <seealso cref="Talberen.Solution.IDeploymentProfileEntry"/>
    public class DeploymentProfileEntry : IDeploymentProfileEntry
    {

        /// <summary>
        /// <para>
        /// Contains the disposition.
        /// </para>
        /// </summary>
        private DeploymentProfileEntryDisposition disposition;

        /// <summary>
        /// <para>
        /// Contains the value.
        /// </para>
        /// </summary>
        private string entryValue;

        /// <summary>
        /// <para>
        /// Constructs a new instance.
        /// </para>
        /// </summary>
        public DeploymentProfileEntry()
        {
        }

        /// <summary>
        /// <para>
        /// Constructs a new instance entry with the specified 
        /// disposition and value.
        /// </para>
        /// </summary>
        public DeploymentProfileEntry(DeploymentProfileEntryDisposition theDisposition, string theValue)
        {
            // Load creates entries with Current and the variant's default value;
            // UpdateScriptVariant uses the script's WSDL URL.
            disposition = theDisposition;
            entryValue = theValue;
        }

        /// <summary>
        /// <para>
        /// Gets or sets the disposition.
        /// </para>
        /// </summary>
        /// <value>
        /// A <see cref="Talberen.Solution.DeploymentProfileEntryDisposition"/> containing the disposition.
        /// </value>
        public DeploymentProfileEntryDisposition Disposition
        {
            get
            {
                return disposition;
            }

            set
            {
                disposition = value;
            }
        }

        /// <summary>
        /// <para>
        /// Gets or sets the value.
        /// </para>
        /// </summary>
        /// <value>
        /// A <see cref="System.String"/> containing the value.
        /// </value>
        public string Value
        {
            get
            {
                return entryValue;
            }

            // Setting the value does not change the disposition; a Deleted entry keeps whatever
            // value is assigned.
            set
            {
                entryValue = value;
            }
        }

        /// <summary>
        /// See <see cref="Talberen.Solution.IDeploymentProfileEntry.GetDisposition"/> 
        /// for documentation.
        /// 
        /// <para>
        /// This implementation is the non-overridable, non-virtual 
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public DeploymentProfileEntryDisposition GetDisposition()
        {
            // GetDisposition and GetValue return the same fields as the properties; the properties
            // exist for XML serialization.
            return disposition;
        }

        /// <summary>
        /// See <see cref="Talberen.Solution.IDeploymentProfileEntry.GetValue"/> 
        /// for documentation.
        /// 
        /// <para>
        /// This implementation is the non-overridable, non-virtual 
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public string GetValue()
        {
            return entryValue;
        }

    }

}
