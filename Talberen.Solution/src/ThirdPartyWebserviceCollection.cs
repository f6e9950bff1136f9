/*
 * Keeps the in-memory list of third-party web service entries and applies the naming rules for
 * them. Lookups by name, pseudo name or file name scan the list with a case-insensitive invariant
 * comparison and return the first match or null. The two validation paths share IsNameValid for
 * the character and length rules but use different duplicate rules. IsWebserviceWithValidName
 * rejects any existing match, which suits adding. IsNameAllowed rejects only when more than one
 * entry already matches, so an entry keeping its own name passes. The string overloads of
 * AddWebservice validate first and throw with the validation message on failure.
 */
using System;
using System.Collections.Generic;
using MelriTro.Solution.Properties;
using System.Text.RegularExpressions;

namespace Talberen.Solution
{
    public class ThirdPartyWebserviceCollection : IThirdPartyWebserviceCollection
    {
        /// <summary>
        /// The backing list. The Webservices setter replaces it wholesale, so a list reference
        /// handed out earlier keeps pointing at the old list.
        /// </summary>
        private List<ThirdPartyWebservice> lstWebservices = null;

        public ThirdPartyWebserviceCollection()
        {
            lstWebservices = new List<ThirdPartyWebservice>();
        }

        /// <summary>
        /// Indexes the list in insertion order. An index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException from List.
        /// </summary>
        public IThirdPartyWebservice this[int i]
        {
            get { return lstWebservices[i]; }
        }

        public List<ThirdPartyWebservice> Webservices
        {
            get
            {
                return lstWebservices;
            }
            set
            {
                lstWebservices = value;
            }
        }

        /// <summary>
        /// Appends without any name or duplicate check. The cast throws InvalidCastException for
        /// any other IThirdPartyWebservice implementation.
        /// </summary>
        public void AddWebservice(IThirdPartyWebservice pobjWebservice)
        {
            lstWebservices.Add((ThirdPartyWebservice)pobjWebservice);
        }

        /// <summary>
        /// The constructor assigns the fields directly, so the name is stored exactly as passed
        /// rather than through the trimming Name setter.
        /// </summary>
        public IThirdPartyWebservice AddWebservice(string strName, string strFileName, string strURL, bool isFile, string strUserName, string strPassword, string strDomain, bool isSpecifiedAccount)
        {
            string theMessage = null;
            bool blnIsNameAllowed = IsWebserviceWithValidName(strName, out theMessage);
            if (blnIsNameAllowed)
            {
                ThirdPartyWebservice objWebservice = new ThirdPartyWebservice(strName, strFileName, strURL, isFile, strUserName, strPassword, strDomain, isSpecifiedAccount);
                Webservices.Add(objWebservice);
                return objWebservice;
            }
            else
            {
                throw new Exception(theMessage);
            }
        }

        /// <summary>
        /// Behaves like the full overload with an empty user name, password and domain and
        /// IsSpecifiedAccount false.
        /// </summary>
        public IThirdPartyWebservice AddWebservice(string strName, string strFileName, string strURL, bool isFile)
        {
            string theMessage = null;
            bool blnIsNameAllowed = IsWebserviceWithValidName(strName, out theMessage);
            if (blnIsNameAllowed)
            {
                ThirdPartyWebservice objWebservice = new ThirdPartyWebservice(strName, strFileName, strURL, isFile, string.Empty, string.Empty, string.Empty, false);
                Webservices.Add(objWebservice);
                return objWebservice;
            }
            else
            {
                throw new Exception(theMessage);
            }
        }

        /// <summary>
        /// PseudoName returns the same value as Name, so this finds the same entry as
        /// GetWebserviceByName.
        /// </summary>
        public IThirdPartyWebservice GetWebserviceByPseudoName(string pstrName)
        {
            IThirdPartyWebservice objWebservice = lstWebservices.Find(
                delegate(ThirdPartyWebservice pobjWebservice)
                {
                    return String.Compare(pobjWebservice.PseudoName, pstrName, StringComparison.InvariantCultureIgnoreCase) == 0;
                }
            );
            return objWebservice;
        }

        public IThirdPartyWebservice GetWebserviceByName(string pstrName)
        {
            IThirdPartyWebservice objWebservice = lstWebservices.Find(
                delegate(ThirdPartyWebservice pobjWebservice)
                {
                    return String.Compare(pobjWebservice.Name, pstrName, StringComparison.InvariantCultureIgnoreCase) == 0;
                }
            );
            return objWebservice;
        }

        public IThirdPartyWebservice GetWebserviceByFileName(string pstrName)
        {
            IThirdPartyWebservice objWebservice = lstWebservices.Find(
                delegate(ThirdPartyWebservice pobjWebservice)
                {
                    return String.Compare(pobjWebservice.FileName, pstrName, StringComparison.InvariantCultureIgnoreCase) == 0;
                }
            );
            return objWebservice;
        }

        /// <summary>
        /// With entries "Stock" and "stock", checking "STOCK" counts 2 and fails with
        /// DuplicateName. With only "Stock" present it counts 1 and passes. When IsNameValid fails,
        /// that method's message is kept instead.
        /// </summary>
        public bool IsNameAllowed(string pstrName, out string theMessage)
        {
            theMessage = null;
            bool blnIsWebserviceNameAllowed = true;

            if (IsNameValid(pstrName, out theMessage))
            {
                int iNameCount = 0;
                for (int i = 0; i < lstWebservices.Count; i++)
                {
                    ThirdPartyWebservice objWebservice = lstWebservices[i];
                    if (String.Compare(objWebservice.Name, pstrName, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        iNameCount = iNameCount + 1;
                    }
                }
                if (iNameCount > 1)
                {
                    blnIsWebserviceNameAllowed = false;
                }
                if (!blnIsWebserviceNameAllowed)
                {
                    theMessage = Resources.DuplicateName;
                }
            }
            else
            {
                blnIsWebserviceNameAllowed = false;
            }

            return blnIsWebserviceNameAllowed;
        }

        /// <summary>
        /// List.Remove matches by Equals, which GuidIdentifiableCommon bases on Id, so the entry
        /// removed is the one sharing the found entry's Id. Returns false on an empty list or when
        /// nothing matches.
        /// </summary>
        public bool RemoveWebserviceByPseudoName(string pstrName)
        {
            bool blnDeleted = false;
            if (lstWebservices.Count > 0)
            {
                ThirdPartyWebservice objWebservice = (ThirdPartyWebservice)GetWebserviceByPseudoName(pstrName);
                if (objWebservice != null)
                {
                    blnDeleted = lstWebservices.Remove(objWebservice);
                }
            }
            return blnDeleted;
        }

        public int GetWebserviceCount()
        {
            return lstWebservices.Count;
        }

        /// <summary>
        /// "Weather" fails with DuplicateName when "weather" already exists, because the lookup
        /// ignores case.
        /// </summary>
        public bool IsWebserviceWithValidName(string pstrWebserviceName, out string theMessage)
        {
            theMessage = null;
            bool blnIsAllowedName = false;

            if (IsNameValid(pstrWebserviceName, out theMessage))
            {
                if (GetWebserviceByName(pstrWebserviceName) != null)
                {
                    theMessage = Resources.DuplicateName;
                    blnIsAllowedName = false;
                }
                else
                {
                    blnIsAllowedName = true;
                }
            }
            else
            {
                blnIsAllowedName = false;
            }
            return blnIsAllowedName;
        }

        /// <summary>
        /// A null name throws on Length. The catch turns that exception's message into theMessage
        /// and returns false.
        /// </summary>
        private bool IsNameValid(string theName, out string theMessage)
        {
            theMessage = null;
            bool isValid = true;
            try
            {
                // "Stock Quote 2" passes. "stock-quote" fails because the hyphen falls outside the
                // allowed class. "   " fails the Trim check. A 151-character name fails with the
                // length message formatted with 150.
                if (theName.Length <= 150)
                {
                    Regex reg = new Regex("[^a-zA-Z0-9 ]");
                    if (reg.IsMatch(theName) || theName.Trim() == string.Empty)
                    {
                        isValid = false;
                        theMessage = Resources.InvalidWebServiceName;
                    }
                }
                else
                {
                    isValid = false;
                    theMessage = (string.Format(Resources.InvalidWebServiceLength, 150));
                }
            }
            catch (Exception e)
            {
                isValid = false;
                theMessage = e.Message;
            }

            return isValid;
        }
    }
}
