namespace Talberen.Solution
{
    using System.Xml.Serialization;

    /// <summary>
    /// A named pattern with a seed value, identified by a Guid through GuidIdentifiableCommon.
    /// </summary>
    public class NameTemplate : GuidIdentifiableCommon, INameTemplate
    {
        private string _name;
        private string _template;
        private string _seedValue;

        public NameTemplate()
        {
        }

        public NameTemplate(string Name, string Template, string SeedValue)
        {
            this._name = Name;
            this._template = Template;
            this._seedValue = SeedValue;
        }

        /// <summary>
        /// Name of Node Template. Must be non-zero. Must be unique within a file.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Template of Node Template. Must be non-zero. 
        /// </summary>
        public string Template
        {
            get { return _template; }
            set { _template = value; }
        }

        public string SeedValue
        {
            get { return _seedValue; }
            // Any value is accepted, including null.
            set
            {
                _seedValue = value;
            }
        }
    }
}
