using System;
using System.Collections;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Talberen.Solution
{
    /// <summary>
    /// A representation of a deployment profile.
    /// <para>
    /// An instance of this class is directly serializable/de-serializable 
    /// to/from an textual representation of a deployment profile.
    /// </para>
    /// </summary>
    /// <seealso cref="Talberen.Solution.IDeploymentProfile"/>
    /// <seealso cref="Talberen.Solution.GuidIdentifiableCommon"/>
    [XmlInclude(typeof(DeploymentProfileEntry))]
    [XmlInclude(typeof(DeploymentVariant))]
    [XmlInclude(typeof(DeploymentProfileScript))]
    public class DeploymentProfile : GuidIdentifiableCommon, IDeploymentProfile
    {
        private string name;
        private string description;
        private string _central;
        /// <summary>
        /// entries and variants are parallel lists: the signature at variants[i] belongs to
        /// entries[i]. variantsToEntries is not serialized and is rebuilt from both lists by
        /// DeserializationSetup, so every add or remove has to keep the indexes aligned.
        /// </summary>
        private ArrayList entries = new ArrayList();
        private ArrayList variants = new ArrayList();
        private Hashtable variantsToEntries = new Hashtable();
        private ArrayList _scriptCollections = new ArrayList();
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public DeploymentProfile()
        {
        }

        /// <summary>
        /// Constructs a new instance with the specified name and 
        /// description.
        /// </summary>
        public DeploymentProfile(string theName, string theDescription)
        {
            Debug.Assert(theName != null);
            Debug.Assert(theName.Length > 0);

            name = theName;
            description = theDescription;
        }

        /// <summary>
        /// <para>
        /// Gets or sets the name.
        /// </para>
        /// </summary>
        /// <value>
        /// A <see cref="System.String"/> containing the name.
        /// </value>
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        /// <summary>
        /// <para>
        /// Gets or sets the description.
        /// </para>
        /// </summary>
        /// <value>
        /// A <see cref="System.String"/> containing the description.
        /// </value>
        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value;
            }
        }

        /// <summary>
        /// <para>
        /// Gets or sets the list of entries.
        /// </para>
        /// </summary>
        /// <value>
        /// A <see cref="System.Array"/> containing the entries.
        /// </value>
        public ArrayList Entries
        {
            get
            {
                return entries;
            }

            set
            {
                entries = value;
            }
        }

        /// <summary>
        /// <para>
        /// Gets or sets the list of variants. 
        /// </para>
        /// </summary>
        /// <value>
        /// A <see cref="System.Array"/> containing the variants.
        /// </value>
        public ArrayList Variants
        {
            get
            {
                return variants;
            }

            set
            {
                variants = value;
            }
        }

        /// <summary>
        /// <para>
        /// Gets or sets the central.
        /// </para>
        /// </summary>
        /// <value>
        /// A <see cref="System.String"/> containing the central url.
        /// </value>
        public string Central
        {
            get
            {
                return _central;
            }

            set
            {
                _central = value;
            }
        }

        public ArrayList ScriptCollections
        {
            get
            {
                return _scriptCollections;
            }

            set
            {
                _scriptCollections = value;
            }
        }

        /// <summary>
        /// See <see cref="Talberen.Solution.IDeploymentProfile.GetName"/> 
        /// for documentation.
        /// 
        /// <para>
        /// This implementation is the non-overridable, non-virtual 
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// <para>
        /// This methods returns a string representation of this entry. 
        /// </para>
        /// </summary>
        /// <returns>
        /// The string representation of this entry.
        /// </returns>
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// See <see cref="Talberen.Solution.IDeploymentProfile.GetDescription"/> 
        /// for documentation.
        /// 
        /// <para>
        /// This implementation is the non-overridable, non-virtual 
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public string GetDescription()
        {
            return description;
        }

        /// <summary>
        /// See <see cref="Talberen.Solution.IDeploymentProfile.GetCentral"/> 
        /// for documentation.
        /// 
        /// <para>
        /// This implementation is the non-overridable, non-virtual
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public string GetCentral()
        {
            return _central;
        }

        /// <summary>
        /// Returns the stored value of the profile, falling back to the variant's default when
        /// there is no entry. Entries marked Deleted still return their stored value.
        /// </summary>
        public string GetValue(IDeploymentVariant theVariant)
        {
            string value = theVariant.GetDefaultValue();
            DeploymentProfileEntry entry = (DeploymentProfileEntry)variantsToEntries[theVariant.GetSignature()];
            if ((entry != null))
            {
                value = entry.GetValue();
            }
            return value;
        }

        /// <summary>
        /// See <see cref="Talberen.Solution.IDeploymentProfile.GetEntry"/> 
        /// for documentation.
        /// 
        /// <para>
        /// This implementation is the non-overridable, non-virtual 
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public IDeploymentProfileEntry GetEntry(IDeploymentVariant theVariant)
        {
            return (IDeploymentProfileEntry)variantsToEntries[theVariant.GetSignature()];
        }

        /// <summary>
        /// See <see cref="Talberen.Solution.IDeploymentProfile.GetEntries"/> 
        /// for documentation.
        /// 
        /// <para>
        /// This implementation is the non-overridable, non-virtual 
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public IDeploymentProfileEntry[] GetEntries()
        {
            return (IDeploymentProfileEntry[])entries.ToArray(typeof(IDeploymentProfileEntry));
        }

        /// <summary>
        /// See <see cref="Talberen.Solution.IDeploymentProfile.DeleteEntry"/> 
        /// for documentation.
        /// 
        /// <para>
        /// This implementation is the non-overridable, non-virtual 
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public void DeleteEntry(IDeploymentVariant theVariant)
        {
            variantsToEntries.Remove(theVariant.GetSignature());
            int l = variants.Count;
            for (int i = 0; (i < l); i++)
            {
                // variants holds signature strings, so the comparison is against the signature.
                // Both lists are shrunk at the same index to stay paired.
                if (object.Equals(variants[i], theVariant.GetSignature()))
                {
                    variants.RemoveAt(i);
                    entries.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// See <see cref="Talberen.Solution.IDeploymentProfile.Load"/> 
        /// for documentation.
        /// 
        /// <para>
        /// This implementation is the non-overridable, non-virtual 
        /// implementation of the interface documented property.
        /// </para>
        /// </summary>
        public void Load(IDeploymentVariant[] theVariants)
        {
            // this table is used to keep track which variants were removed 
            // from the profile, need to set their dispositions accordingly
            Hashtable variantsInProfile = new Hashtable();
            // Every signature known to the profile is recorded first. Those not seen among
            // theVariants are then marked Deleted instead of being removed, so their values are
            // kept.
            foreach (string variant in variants)
            {
                variantsInProfile[variant] = 1;
            }

            foreach (IDeploymentVariant variant in theVariants)
            {
                if ((variantsToEntries[variant.GetSignature()] == null))
                {
                    // if no values exist for this variant, create one initialized 
                    // with the current value
                    DeploymentProfileEntry _entry = new DeploymentProfileEntry(DeploymentProfileEntryDisposition.Current, variant.GetDefaultValue());
                    variantsToEntries[variant.GetSignature()] = _entry;
                    entries.Add(_entry);
                    variants.Add(variant.GetSignature());
                }
                else if ((((DeploymentProfileEntry)variantsToEntries[variant.GetSignature()]).Disposition == DeploymentProfileEntryDisposition.Deleted))
                {
                    // if a variant still exists but its disposition is removed, 
                    // consider the variant added

                    DeploymentProfileEntry _entry = new DeploymentProfileEntry(DeploymentProfileEntryDisposition.Current, variant.GetDefaultValue());
                    variantsToEntries[variant.GetSignature()] = _entry;
                    entries[variants.IndexOf(variant.GetSignature())] = _entry;
                    variantsInProfile.Remove(variant.GetSignature());
                }
                else
                {
                    variantsInProfile.Remove(variant.GetSignature());
                }
            }

            foreach (string lostVariant in variantsInProfile.Keys)
            {
                ((DeploymentProfileEntry)variantsToEntries[lostVariant]).Disposition = DeploymentProfileEntryDisposition.Deleted;
            }
        }

        public DeploymentProfileScript[] GetScripts()
        {
            return (DeploymentProfileScript[])_scriptCollections.ToArray(typeof(DeploymentProfileScript));
        }

        public void UpdateScriptCollection(List<TransactionScript> transactionScripts, List<QueryScript> queryScripts)
        {
            foreach (DeploymentProfileScript _script in _scriptCollections)
            {
                string server;
                string client;
                string sapServer = _script.SapServerName;

                // Expects "kind:server-client". For "production:host1-100" the server is "host1"
                // and the client is "100". A value without ':' or '-', or a null value, throws.
                server = sapServer.Substring(sapServer.IndexOf(':') + 1, sapServer.IndexOf("-") - sapServer.IndexOf(':') - 1);
                client = sapServer.Substring(sapServer.IndexOf('-') + 1, sapServer.Length - sapServer.IndexOf('-') - 1);

                ITalberenScript script;
                // Any source other than Transaction is looked up among the query scripts.
                if (_script.Source == DeploymentVariantSource.Transaction)
                    script = transactionScripts.Find(delegate(TransactionScript tt) { return string.Compare(tt.ScriptName, _script.ScriptName, StringComparison.InvariantCultureIgnoreCase) == 0; });
                else
                    script = queryScripts.Find(delegate(QueryScript qt) { return string.Compare(qt.ScriptName, _script.ScriptName, StringComparison.InvariantCultureIgnoreCase) == 0; });

                if (script != null)
                {
                    script.SapServer = server;
                    script.SapClient = client;
                    script.SystemPostOrDelegate = _script.IsSystemPost;
                    script.SystemPostUserName = _script.UserName;
                }
            }
        }

        /// <summary>
        /// Copies each matching script's WsdlUrl into the profile as a Current entry for its web
        /// service variant. The script is chosen by the ".txr" or ".qsq" extension of the summary.
        /// </summary>
        public void UpdateScriptVariant(List<TransactionScript> transactionScripts, List<QueryScript> queryScripts, IDeploymentVariant[] theVariants)
        {
            for (int i = 0; i < theVariants.Length; i++)
            {
                IDeploymentVariant variant = theVariants[i];
                if (variant.GetType() == typeof(DeploymentVariantExecutorWorkflowTalberenWebServiceImpl))
                {
                    string scriptName = variant.GetSummary();
                    scriptName = scriptName != null ? scriptName : string.Empty;
                    ITalberenScript script = null;
                    if (scriptName.ToLower().EndsWith(".txr"))
                        script = transactionScripts.Find(delegate(TransactionScript tt) { return string.Compare(tt.ScriptName, scriptName.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0; });
                    else if (scriptName.ToLower().EndsWith(".qsq"))
                        script = queryScripts.Find(delegate(QueryScript qt) { return string.Compare(qt.ScriptName, scriptName.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0; });

                    if (script != null)
                    {
                        IDeploymentProfileEntry _entry = GetEntry(variant);
                        DeploymentProfileEntry _value = new DeploymentProfileEntry(DeploymentProfileEntryDisposition.Current, script.WsdlUrl);
                        variantsToEntries[variant.GetSignature()] = _value;
                        if (_entry != null)
                        {
                            // The existing entry is replaced in place so that its position still
                            // lines up with its signature in variants.
                            entries[entries.IndexOf(_entry)] = _value;
                        }
                        else
                        {
                            entries.Add(_value);
                            variants.Add(variant.GetSignature());
                        }
                    }
                }
            }
        }

        public bool IsScriptExist(string theName)
        {
            Debug.Assert(theName != null);
            Debug.Assert(theName.Length > 0);

            bool _nameExist = false;
            foreach (DeploymentProfileScript _script in _scriptCollections)
            {
                // Names are compared case-insensitively; the loop continues after a match but the
                // result is the same.
                if (_script.ScriptName.ToLower() == theName.ToLower())
                {
                    _nameExist = true;
                }
            }

            return _nameExist;
        }

        public bool Validate(out List<string> pstrErrorList, bool pblnIsEnterpriseMode, IDeploymentVariant[] theVariants)
        {
            bool _retVal = true;
            pstrErrorList = new List<string>();

            #region Validate Share Point Site
            foreach (IDeploymentVariant variant in theVariants)
            {
                // A variant whose summary is null makes Equals throw.
                if (variant.GetSummary().Equals("Sharepoint Site", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        DeploymentProfileEntry _entry = (DeploymentProfileEntry)variantsToEntries[variant.GetSignature()];
                        // The default profile is exempt, and so are missing or Deleted entries.
                        // Any exception from the Uri constructor, including on a null value,
                        // becomes a validation error.
                        if ((_entry != null) && (_entry.Disposition != DeploymentProfileEntryDisposition.Deleted) && (this.Id != SolutionConstants.DEFAULT_DEPLOYMENT_PROFILE_GUID))
                        {
                            var entryValue = _entry.Value;
                            Uri uri_SharePointSite = new Uri(entryValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        pstrErrorList.Add("Invalid SharePoint Site. " + ex.Message);
                        _retVal = false;
                    }
                }
            }
            #endregion Validate Share Point Site

            #region Validate Enterprise Deployment Profile
            // The Central URL and SAP settings are required only in enterprise mode and only when
            // the profile has scripts.
            if (pblnIsEnterpriseMode)
            {
                if (_scriptCollections.Count > 0)
                {
                    if (string.IsNullOrEmpty(this.Central))
                    {
                        pstrErrorList.Add("Deployment Profile : " + name + ", Missing Parameter: Foundation Url");
                        _retVal = false;
                    }
                    foreach (DeploymentProfileScript _script in _scriptCollections)
                    {
                        if (string.IsNullOrEmpty(_script.SapServerName))
                        {
                            pstrErrorList.Add("Deployment Profile : " + name + ", Missing Parameter : " + _script.ScriptName + " - SAP Server.");
                            _retVal = false;
                        }
                        if (_script.IsSystemPost)
                        {
                            if (string.IsNullOrEmpty(_script.UserName))
                            {
                                pstrErrorList.Add("Deployment Profile : " + name + ", Missing Parameter : " + _script.ScriptName + " - System post User Name.");
                                _retVal = false;
                            }
                        }
                    }
                }
            }
            #endregion Validate Enterprise Deployment Profile

            return _retVal;
        }

        /// <summary>
        /// To identify Deployment profile are having SAP Production Tcodes
        /// </summary>
        /// <returns></returns>
        public bool HasSAPProduction()
        {
            bool retHasSAPProduction = false;
            string sapServer;
            foreach (DeploymentProfileScript _script in _scriptCollections)
            {
                // The part before ':' is compared case-insensitively with "production". A
                // non-empty value without ':' throws because IndexOf returns -1.
                sapServer = !string.IsNullOrEmpty(_script.SapServerName) ? _script.SapServerName.Substring(0, _script.SapServerName.IndexOf(':')).ToLower() : string.Empty;
                if (sapServer.Equals("production"))
                {
                    retHasSAPProduction = true;
                    break;
                }
            }
            return retHasSAPProduction;
        }

        /// <summary>
        /// Must run after deserialization before any lookup, because the hashtable is not
        /// serialized. If the lists differ in length, indexing entries throws.
        /// </summary>
        internal void DeserializationSetup()
        {
            int i, l = variants.Count;

            for (i = 0; (i < l); i++)
            {
                variantsToEntries[variants[i]] = entries[i];
            }
        }

        internal IDeploymentProfileEntry GetEntry(string theSignature)
        {
            return (IDeploymentProfileEntry)variantsToEntries[theSignature];
        }

    }

}
