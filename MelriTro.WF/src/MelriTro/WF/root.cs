#pragma warning disable 1591

namespace MelriTro.WF {
    using System.Xml.Serialization;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class root {
        
        private string workareaField;
        
        private string processrecordidField;
        
        /// <remarks/>
        public string WORKAREA {
            get {
                return this.workareaField;
            }
            set {
                this.workareaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/office/infopath/2003/myXSD/2015-02-06T13:29:43")]
        public string PROCESSRECORDID {
            get {
                return this.processrecordidField;
            }
            set {
                this.processrecordidField = value;
            }
        }
    }
}

#pragma warning restore 1591
